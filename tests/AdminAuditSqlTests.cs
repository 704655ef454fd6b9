using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace ExchBGCS.Tests
{
    public class AdminAuditSqlTests
    {
        static string Ago(double days) => DateTime.Now.AddDays(-days).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);

        static AuditO365Result Change(string cmdlet, string objectClass, string identity, string when, params string[] parameters)
        {
            AuditO365Result result = new AuditO365Result
            {
                Who = "admin@fabrikam.onmicrosoft.com", When = when, Where = "AM0PR01MB0001", CmdletName = cmdlet,
                Operation = "Properties Modified", ObjectClass = objectClass, ModifyType = cmdlet.Split('-')[0].ToLower(),
                ObjectPath = identity, Identity = identity, CommandletParameter = new Dictionary<string, string> { { "Identity", identity } },
            };
            for (int i = 0; i < parameters.Length; i += 2)
                result.CommandletParameter.Add(parameters[i], parameters[i + 1]);
            return result;
        }

        /// <summary>Writes the dump as Form1 does, then stores it as bgWorkerSqlDataFiller does.</summary>
        static void Store(SourceDomainInfo info, params AuditO365Result[] changes)
        {
            ErrorAndLog log = new ErrorAndLog(DateTime.Now, false);
            using (SqlUtility sql = new SqlUtility())
            {
                sql.AddDataToXMLFile(new AuditFinishData { AuditData = changes.ToList(), SourceDomainInfo = info }, log);
                Assert.True(File.Exists(info.BackupDumpFilePath));
                sql.WriteXmlToSql(info, log);
            }
        }

        [Fact]
        public void DumpsBecomeAuditRowsWithOldAndNewValues()
        {
            const string domain = "sql-admin.onmicrosoft.com", database = "AuditAdmin";
            SourceDomainInfo info = SqlServerStandIn.DomainInfo(domain, database);
            Store(info, Change("Set-Mailbox", "Mailbox", "Alice Admin", Ago(0.1), "Hide from address Lists", "True", "Office", "Paris"),
                Change("Update-RoleGroupMember", "Role Group", "Help Desk", Ago(0.1), "Members", "alice;bob"));

            Assert.Single(SqlServerStandIn.Rows("master", "SELECT name FROM sys.databases WHERE name = 'AuditAdmin'"));
            Assert.False(File.Exists(info.BackupDumpFilePath));
            Assert.StartsWith("Data insertion successful on : ", SqlServerStandIn.RegistryValue(domain, "Changes", "DT_INST"));
            foreach (string table in new[] { "VK_LEP_EXCH_AUDIT", "VK_LEP_EXCH_AUDIT_RADAR", "VK_LEP_EXCH_AUDIT_THA" })
                Assert.Equal(2, SqlServerStandIn.Rows(database, "SELECT LWhat FROM " + table).Count);
            string[] mailbox = SqlServerStandIn.Rows(database, "SELECT LWhat, Criticality, LOperation FROM VK_LEP_EXCH_AUDIT WHERE LIdentity = 'Alice Admin'").Single();
            Assert.StartsWith("Mailbox Properties Modified", mailbox[0]);
            Assert.Contains("Attribute: Hide from address Lists", mailbox[0]);
            Assert.Contains("Old Value: False", mailbox[0]);
            Assert.Contains("New Value: Paris", mailbox[0]);
            Assert.Equal("Medium", mailbox[1]);
            Assert.Equal("Paris", SqlServerStandIn.Rows(database, "SELECT LValue FROM VK_LEP_EXCH_AUDIT_OLD WHERE LIdentity = 'Alice Admin' AND LAttribute = 'Office'").Single()[0]);

            info.BackupDumpFilePath = Path.Combine(Path.GetDirectoryName(info.BackupDumpFilePath), "second.xml");
            Store(info, Change("Set-Mailbox", "Mailbox", "Alice Admin", Ago(0.05), "Office", "London"),
                Change("Update-RoleGroupMember", "Role Group", "Help Desk", Ago(0.05), "Members", "alice;carol"));
            string moved = SqlServerStandIn.Rows(database, "SELECT LWhat FROM VK_LEP_EXCH_AUDIT WHERE LIdentity = 'Alice Admin' AND LWhat LIKE '%London%'").Single()[0];
            Assert.Contains("Old Value: Paris", moved);
            Assert.Contains("New Value: London", moved);
            Assert.Equal("London", SqlServerStandIn.Rows(database, "SELECT LValue FROM VK_LEP_EXCH_AUDIT_OLD WHERE LIdentity = 'Alice Admin' AND LAttribute = 'Office'").Single()[0]);
            List<string[]> members = SqlServerStandIn.Rows(database, "SELECT LOperation, LWhat, Criticality FROM VK_LEP_EXCH_AUDIT WHERE LIdentity = 'Help Desk' AND LOperation LIKE 'Members%' ORDER BY LOperation");
            Assert.Equal(new[] { "Members added", "Members Removed" }, members.Select(m => m[0]).ToArray());
            Assert.Contains("Value: carol", members[0][1]);
            Assert.Contains("Value: bob", members[1][1]);
            Assert.All(members, m => Assert.Equal("High", m[2]));
        }

        [Fact]
        public void OldValuesAreThoseOfTheSameObject()
        {
            const string domain = "sql-old.onmicrosoft.com", database = "AuditOld";
            SourceDomainInfo info = SqlServerStandIn.DomainInfo(domain, database);
            AuditO365Result team = Change("Set-DistributionGroup", "Distribution Group", "Sales", Ago(0.2), "Office", "Paris");
            team.ObjectPath = "Sales Team";
            Store(info, team, Change("Set-Mailbox", "Mailbox", "Pat O'Brien", Ago(0.2), "Office", "Dublin"));

            info.BackupDumpFilePath = Path.Combine(Path.GetDirectoryName(info.BackupDumpFilePath), "second.xml");
            Store(info, Change("Set-DistributionGroup", "Distribution Group", "Sales", Ago(0.1), "Office", "London"),
                Change("Set-Mailbox", "Mailbox", "Pat O'Brien", Ago(0.1), "Office", "Cork"));
            Assert.Contains("Old Value: N/A", SqlServerStandIn.Rows(database, "SELECT LWhat FROM VK_LEP_EXCH_AUDIT WHERE LWhat LIKE '%London%'").Single()[0]);
            Assert.Contains("Old Value: Dublin", SqlServerStandIn.Rows(database, "SELECT LWhat FROM VK_LEP_EXCH_AUDIT WHERE LWhat LIKE '%Cork%'").Single()[0]);
        }

        [Fact]
        public void WrongPasswordKeepsTheDumpAndSaysWhy()
        {
            const string domain = "sql-password.onmicrosoft.com";
            SourceDomainInfo info = SqlServerStandIn.DomainInfo(domain, "AuditPassword", "not-the-password");
            Store(info, Change("Set-Mailbox", "Mailbox", "Bob Builder", Ago(0.1), "Office", "Rome"));
            Assert.True(File.Exists(info.BackupDumpFilePath));
            string status = SqlServerStandIn.RegistryValue(domain, "Changes", "DT_INST");
            Assert.StartsWith("Connection Failed on : ", status);
            Assert.Contains("Login failed for user 'sa'.", status);
        }

        [Fact]
        public void ARecordWhoseWhenIsNoDateFailsAlone()
        {
            const string domain = "sql-baddate.onmicrosoft.com", database = "AuditBadDate";
            SourceDomainInfo info = SqlServerStandIn.DomainInfo(domain, database);
            Store(info, Change("Set-Mailbox", "Mailbox", "Carol Clerk", "yesterday-ish", "Office", "Oslo"),
                Change("Set-Mailbox", "Mailbox", "Dan Driver", Ago(0.1), "Office", "Lima"));
            Assert.Equal("Dan Driver", SqlServerStandIn.Rows(database, "SELECT LIdentity FROM VK_LEP_EXCH_AUDIT").Single()[0]);
            // the dump is kept for the record that failed, and for it alone
            System.Xml.XmlDocument dump = new System.Xml.XmlDocument();
            dump.Load(info.BackupDumpFilePath);
            Assert.Equal("Carol Clerk", dump.SelectSingleNode("/AuditData/AuditInfo/Identity").InnerText);
            Assert.Single(dump.SelectNodes("/AuditData/AuditInfo").Cast<System.Xml.XmlNode>());
        }

        [Fact]
        public void CleanUpRunsAfterADayAndRemovesOnlyOldRows()
        {
            const string domain = "sql-cleanup.onmicrosoft.com", database = "AuditCleanUp";
            SourceDomainInfo info = SqlServerStandIn.DomainInfo(domain, database);
            Store(info, Change("Set-Mailbox", "Mailbox", "Old Mailbox", Ago(10), "Office", "Kyiv"),
                Change("Set-Mailbox", "Mailbox", "New Mailbox", Ago(0.1), "Office", "Riga"));
            Assert.Equal(2, SqlServerStandIn.Rows(database, "SELECT LIdentity FROM VK_LEP_EXCH_AUDIT_THA").Count);

            info.LastOldRecordsCleanupTime = DateTime.Now.AddHours(-25);
            info.BackupDumpFilePath = Path.Combine(Path.GetDirectoryName(info.BackupDumpFilePath), "second.xml");
            Store(info, Change("Set-Mailbox", "Mailbox", "Next Mailbox", Ago(0.05), "Office", "Bern"));
            Assert.Equal(new[] { "New Mailbox", "Next Mailbox" }, SqlServerStandIn.Rows(database, "SELECT LIdentity FROM VK_LEP_EXCH_AUDIT_THA ORDER BY LIdentity").Select(r => r[0]).ToArray());
            Assert.Equal(3, SqlServerStandIn.Rows(database, "SELECT LIdentity FROM VK_LEP_EXCH_AUDIT_RADAR").Count);
            Assert.Equal(3, SqlServerStandIn.Rows(database, "SELECT LIdentity FROM VK_LEP_EXCH_AUDIT").Count);
            Assert.NotEqual("", SqlServerStandIn.RegistryValue(domain, "", "DelRecDate"));
        }
    }
}
