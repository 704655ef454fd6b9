using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ExchBGCS.Tests
{
    public class MailboxAccessAuditTests
    {
        static List<AuditO365Result> Audit(string domain, MailboxesToAuditSelectionRule rule, params string[] selected)
        {
            Office365StandIn.EnsureStarted();
            AuditHarness.Reset(domain);
            SourceDomainInfo info = Office365StandIn.DomainInfo(domain);
            info.MailboxesToAuditSelectionRule = rule;
            info.MailboxesToAudit = selected.ToList();
            AuditHarness harness = new AuditHarness();
            harness.Run(info);
            Assert.All(harness.Mailbox, e => Assert.True(e.Success, e.ErrorString));
            // the last event is MailboxAccessAudit's: both sources through the selection rule
            return harness.Mailbox.Last().AuditDataListMBA;
        }

        /// <summary>An audit of the days of November 2026 from firstDay to lastDay, where only the tenant's November records lie.</summary>
        static AuditHarness AuditNovember(int firstDay, int lastDay)
        {
            Office365StandIn.EnsureStarted();
            AuditHarness.Reset(Office365StandIn.Domain);
            SourceDomainInfo info = Office365StandIn.DomainInfo();
            info.StartDate = "11/" + firstDay + "/2026 00:00:00";
            info.EndDate = "11/" + lastDay + "/2026 00:00:00";
            AuditHarness harness = new AuditHarness();
            harness.Run(info);
            return harness;
        }

        static string[] Subjects(List<AuditO365Result> data) =>
            data.Select(r => r.Operation + " " + r.ActionPerformedOn).OrderBy(s => s).ToArray();

        [Fact]
        public void AllMailboxesKeepBothSourcesAndOnlyAuditedOperations()
        {
            List<AuditO365Result> data = Audit(Office365StandIn.Domain, MailboxesToAuditSelectionRule.AllMailboxes);
            Assert.Equal(new[] { "HardDelete Alice Admin", "Move bob@fabrikam.onmicrosoft.com", "MoveToDeletedItems Carol Clerk", "SendAs Bob Builder", "Update Alice Admin", "Update Bob Builder" }, Subjects(data));

            AuditO365Result update = data.Single(r => r.Operation == "Update" && r.ActionPerformedOn == "Alice Admin");
            Assert.Equal("Bob Builder", update.ActionPerformedBy);
            Assert.Contains("Updated Attribute Details", update.What);
            Assert.Contains("Subject : Board minutes", update.What);
            Assert.Contains("Logon Type : Delegate", update.What);
            AuditO365Result delete = data.Single(r => r.Operation == "HardDelete");
            Assert.Contains("Subject : Quarterly budget", delete.What);
            Assert.Equal("Admin", delete.LogonType);
            Assert.Equal("outlook.exe", data.Single(r => r.Operation == "MoveToDeletedItems").ToolUsed);
            // the move came first without its user and then whole: it is kept, on the mailbox it went to, from the folder of its item
            Assert.Equal("\\Archive", data.Single(r => r.Operation == "Move").FolderPath);
            Assert.NotEmpty(System.IO.Directory.GetFiles(AuditHarness.DumpFolder(Office365StandIn.Domain, "DT_INST_FAILD_MBA"), "*.xml"));

            // a second run finds the same records again, and leaves them out
            AuditHarness again = new AuditHarness();
            again.Run(Office365StandIn.DomainInfo());
            Assert.Empty(again.Mailbox.Last().AuditDataListMBA);
        }

        [Fact]
        public void ARecordWithoutClientAddressOrToolKeepsNullForThem()
        {
            AuditHarness harness = AuditNovember(5, 15);
            Assert.All(harness.Mailbox, e => Assert.True(e.Success, e.ErrorString));
            AuditO365Result delete = harness.Mailbox.Last().AuditDataListMBA.Single(r => r.Operation == "HardDelete" && r.ActionPerformedOn == "Bob Builder");
            Assert.Equal("null", delete.From);
            Assert.Equal("null", delete.ToolUsed);
        }

        [Fact]
        public void ARunThatFailsConvertingItsRecordsLeavesThemToTheNextRun()
        {
            AuditHarness harness = AuditNovember(16, 25);   // its one record has no logon user
            Assert.False(harness.Mailbox.First().Success);
            Assert.Equal("", RegistryUtility.GetLastModifiedRecordTimeMBA(Office365StandIn.Domain, new ErrorAndLog(System.DateTime.Now, false)));
        }

        [Fact]
        public void ARecordAtTheLastRunsTimeIsMarkedToSkipWhateverTheCulture()
        {
            Office365StandIn.EnsureStarted();
            AuditHarness.Reset(Office365StandIn.Domain);
            SourceDomainInfo info = Office365StandIn.DomainInfo();
            info.EndDate = "12/09/2026 09:35:00";
            new AuditHarness().Run(info);   // ends with the record of 09:30
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                AuditHarness harness = new AuditHarness();
                harness.Run(Office365StandIn.DomainInfo());
                List<AuditO365Result> data = harness.Mailbox.First().AuditDataListMBA;
                Assert.True(data.Single(r => r.ActionPerformedOn == "Carol Clerk").SkipRecord);
                Assert.False(data.Single(r => r.ActionPerformedOn == "Bob Builder").SkipRecord);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SelectedOnlyKeepsTheSelectedMailboxes()
        {
            List<AuditO365Result> data = Audit("fabrikam-selected.onmicrosoft.com", MailboxesToAuditSelectionRule.SelectedOnly, "alice@fabrikam.onmicrosoft.com", "");
            Assert.Equal(new[] { "HardDelete Alice Admin", "Update Alice Admin" }, Subjects(data));
        }

        [Fact]
        public void AllButExcludingSelectedLeavesTheSelectedMailboxesOut()
        {
            List<AuditO365Result> data = Audit("fabrikam-excluding.onmicrosoft.com", MailboxesToAuditSelectionRule.AllButExcludingSelected, "alice@fabrikam.onmicrosoft.com");
            Assert.Equal(new[] { "Move bob@fabrikam.onmicrosoft.com", "MoveToDeletedItems Carol Clerk", "SendAs Bob Builder", "Update Bob Builder" }, Subjects(data));
        }
    }
}
