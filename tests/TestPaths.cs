using System;
using System.Diagnostics;
using System.IO;

namespace ExchBGCS.Tests
{
    /// <summary>Folders the tests use: the checkout, the built program, and scratch folders of their own.</summary>
    static class TestPaths
    {
        public static string TestsFolder => Path.GetDirectoryName(typeof(TestPaths).Assembly.Location);

        public static string RepoFolder
        {
            get
            {
                string folder = TestsFolder;
                while (!Directory.Exists(Path.Combine(folder, "example")))
                    folder = Path.GetDirectoryName(folder);
                return folder;
            }
        }

        public static string NewScratchFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "exchbgcs-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void CopyFolder(string from, string to)
        {
            foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(to + dir.Substring(from.Length));
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                File.Copy(file, to + file.Substring(from.Length));
        }
    
        /// <summary>
        /// Starts stubs/NAME (stopped when the tests end) and gives its port, from its first line "listening on N";
        /// what it prints after that goes to the file log.
        /// </summary>
        public static int StartStandIn(string name, string arguments, string log)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(RepoFolder, "stubs", name, "bin/Debug/net10.0", name + ".dll") + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            Process server = Process.Start(start);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { server.Kill(); } catch { } };
            string line = server.StandardOutput.ReadLine();
            if (line == null || !line.StartsWith("listening on "))
                throw new InvalidOperationException(name + " stand-in did not start: " + line);
            new System.Threading.Thread(() =>
            {
                for (string request; (request = server.StandardOutput.ReadLine()) != null;)
                    File.AppendAllText(log, request + "\n");
            }) { IsBackground = true }.Start();
            return int.Parse(line.Substring("listening on ".Length));
        }
    }
}
