using System;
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
    }
}
