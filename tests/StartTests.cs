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

        [Fact]
        public void ThreadCountAndIntervalThatAreNoNumberKeepTheirDefaults()
        {
            string suite = Common.RegistryDefaultExchDomainsList.Replace("\\ExchOnlineDomainsList", "");
            using (Microsoft.Win32.RegistryKey threads = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(suite + "\\TOTAL_THREADS"))
                threads.SetValue("TOTAL_THREADS", "two");
            using (Microsoft.Win32.RegistryKey domains = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Common.RegistryDefaultExchDomainsList))
                domains.SetValue("m_strTimeIntervel", "five");
            try
            {
                ErrorAndLog log = new ErrorAndLog(DateTime.Now, false);
                Assert.Equal(2, RegistryUtility.GetMaxThreadCount(log));
                Assert.Equal(5, RegistryUtility.GetWaitInterval(log));
            }
            finally
            {
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(suite + "\\TOTAL_THREADS", false);
                using (Microsoft.Win32.RegistryKey domains = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Common.RegistryDefaultExchDomainsList))
                    domains.DeleteValue("m_strTimeIntervel", false);
            }
        }
    }
}
