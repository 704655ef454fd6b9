using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace ExchBGCS.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartedProgramReportsMissingLicenceInAgComm()
        {
            string run = TestPaths.NewScratchFolder();
            string registry = Path.Combine(run, "registry");
            TestPaths.CopyFolder(Path.Combine(TestPaths.RepoFolder, "example", "registry"), registry);
            string agComm = Path.Combine(registry, "LocalMachine/software/wow6432node/sysazoauditor suite/sysazoauditor suite/exchonlinedomainslist/contoso.onmicrosoft.com/ag_comm/values.xml");

            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(TestPaths.TestsFolder, "ExchBGCS.exe") + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = run,
            };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            start.EnvironmentVariables["programdata"] = run + "/";
            using (Process program = Process.Start(start))
            {
                try
                {
                    string text = "";
                    for (int i = 0; i < 60 && !text.Contains("License expired or no license found"); i++)
                    {
                        Thread.Sleep(500);
                        try { text = File.ReadAllText(agComm); } catch (IOException) { }
                    }
                    Assert.Contains("Connection failed on : ", text);
                    Assert.Contains("License expired or no license found", text);
                    Assert.False(program.HasExited);
                }
                finally
                {
                    if (!program.HasExited)
                        program.Kill();
                }
            }
        }
    }
}
