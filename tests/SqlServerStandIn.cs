using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace ExchBGCS.Tests
{
    /// <summary>Starts stubs/SqlServer once for the whole run with a data folder of its own.</summary>
    static class SqlServerStandIn
    {
        public const string Login = "sa";
        public const string Password = "Str0ng!Pass";

        static readonly Lazy<string> s_Server = new Lazy<string>(Start);

        public static string Server => s_Server.Value;

        static string Start()
        {
            string folder = TestPaths.NewScratchFolder();
            int port = TestPaths.StartStandIn("SqlServer", "--data \"" + folder + "\" --login " + Login + " --password " + Password, Path.Combine(folder, "sqlserver.log"));
            return "127.0.0.1," + port;
        }

        /// <summary>A licensed domain whose audit database is on the stand-in, with its registry key as the console leaves it.</summary>
        public static SourceDomainInfo DomainInfo(string domain, string database, string password = Password)
        {
            Registry.LocalMachine.DeleteSubKeyTree(Common.RegistryDefaultExchDomainsList + "\\" + domain, false);
            Registry.LocalMachine.CreateSubKey(Common.RegistryDefaultExchDomainsList + "\\" + domain + "\\Changes").Close();
            return new SourceDomainInfo
            {
                DomainName = domain,
                LicenseExists = true,
                SqlConnectionString = Common.GetConnectionString(Server, database, Login, password),
                BackupDumpFilePath = Path.Combine(TestPaths.NewScratchFolder(), DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_ffff") + ".xml"),
                LastOldRecordsCleanupTime = DateTime.Now,
                LastOldRecordsCleanupTimeMBA = DateTime.Now,
            };
        }

        public static string RegistryValue(string domain, string key, string name) =>
            Convert.ToString(Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultExchDomainsList + "\\" + domain + "\\" + key)?.GetValue(name));

        /// <summary>Rows of a query on a database of the stand-in, each value as text.</summary>
        public static List<string[]> Rows(string database, string sql)
        {
            using (SqlConnection connection = new SqlConnection(Common.GetConnectionString(Server, database, Login, Password)))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                List<string[]> rows = new List<string[]>();
                using (SqlDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i))).ToArray());
                return rows;
            }
        }
    }
}
