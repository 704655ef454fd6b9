using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace ExchBGCS.Tests
{
    public class MailboxAccessSqlTests
    {
        static AuditO365Result Access(string on, string operation, double daysAgo, bool skip = false) => new AuditO365Result
        {
            DomainName = "sql-mba.onmicrosoft.com", ActionPerformedOn = on, ActionPerformedBy = "Bob Builder", Operation = operation,
            When = DateTime.Now.AddDays(-daysAgo).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture),
            What = "Action Performed on : " + on + "\r\nOperation : " + operation, SkipRecord = skip,
        };

        [Fact]
        public void MailboxAccessDumpsBecomeRowsOnce()
        {
            const string domain = "sql-mba.onmicrosoft.com", database = "AuditMailboxAccess";
            SourceDomainInfo info = SqlServerStandIn.DomainInfo(domain, database);
            ErrorAndLog log = new ErrorAndLog(DateTime.Now, false);
            AuditFinishData data = new AuditFinishData
            {
                AuditData = new[] { Access("Alice Admin", "HardDelete", 0.1), Access("Carol Clerk", "Update", 0.2), Access("Dan Driver", "SendAs", 0.3, skip: true) }.ToList(),
                SourceDomainInfo = info,
            };
            using (SqlUtility sql = new SqlUtility())
                for (int run = 0; run < 2; run++)
                {
                    sql.AddDataToXMLFileMBA(data, log);
                    sql.WriteXmlToSqlMBA(info, log);
                    Assert.False(File.Exists(info.BackupDumpFilePath));
                }

            foreach (string table in new[] { "EXCH_TYPE1_ONL", "EXCH_TYPE1_ONL_DASHBOARD", "EXCH_TYPE1_ONL_THA" })
                Assert.Equal(new[] { "Alice Admin HardDelete", "Carol Clerk Update" },
                    SqlServerStandIn.Rows(database, "SELECT ActionPerformedOn, Operation FROM " + table + " ORDER BY ActionPerformedOn").Select(r => r[0] + " " + r[1]).ToArray());
            Assert.Contains("Operation : HardDelete", SqlServerStandIn.Rows(database, "SELECT What FROM EXCH_TYPE1_ONL WHERE Operation = 'HardDelete'").Single()[0]);
            Assert.StartsWith("Data insertion successful on : ", SqlServerStandIn.RegistryValue(domain, "MBAChanges", "DT_INST_MBA"));
        }

        [Fact]
        public void WrongPasswordKeepsTheDumpAndSaysWhyInTheMailboxStatus()
        {
            const string domain = "sql-mba-password.onmicrosoft.com";
            SourceDomainInfo info = SqlServerStandIn.DomainInfo(domain, "AuditMailboxPassword", "not-the-password");
            ErrorAndLog log = new ErrorAndLog(DateTime.Now, false);
            using (SqlUtility sql = new SqlUtility())
            {
                sql.AddDataToXMLFileMBA(new AuditFinishData { AuditData = new[] { Access("Alice Admin", "HardDelete", 0.1) }.ToList(), SourceDomainInfo = info }, log);
                sql.WriteXmlToSqlMBA(info, log);
            }
            Assert.True(File.Exists(info.BackupDumpFilePath));
            string status = SqlServerStandIn.RegistryValue(domain, "MBAChanges", "DT_INST_MBA");
            Assert.StartsWith("Connection Failed on : ", status);
            Assert.Contains("Login failed for user 'sa'.", status);
        }

        [Fact]
        public void ARecordThatFailsIsKeptInTheDump()
        {
            const string domain = "sql-mba-baddate.onmicrosoft.com", database = "AuditMailboxBadDate";
            SourceDomainInfo info = SqlServerStandIn.DomainInfo(domain, database);
            AuditO365Result badDate = Access("Carol Clerk", "Update", 0.2);
            badDate.When = "yesterday-ish";
            ErrorAndLog log = new ErrorAndLog(DateTime.Now, false);
            using (SqlUtility sql = new SqlUtility())
            {
                sql.AddDataToXMLFileMBA(new AuditFinishData { AuditData = new[] { Access("Alice Admin", "HardDelete", 0.1), badDate }.ToList(), SourceDomainInfo = info }, log);
                sql.WriteXmlToSqlMBA(info, log);
            }
            Assert.Equal("Alice Admin", SqlServerStandIn.Rows(database, "SELECT ActionPerformedOn FROM EXCH_TYPE1_ONL").Single()[0]);
            System.Xml.XmlDocument dump = new System.Xml.XmlDocument();
            dump.Load(info.BackupDumpFilePath);
            Assert.Equal("Carol Clerk", dump.SelectSingleNode("/AuditDataMBA/AuditInfo/ActionPerformedOn").InnerText);
            Assert.Single(dump.SelectNodes("/AuditDataMBA/AuditInfo").Cast<System.Xml.XmlNode>());
        }
    }
}
