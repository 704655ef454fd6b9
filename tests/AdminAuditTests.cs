using System;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Xunit;

namespace ExchBGCS.Tests
{
    public class AdminAuditTests
    {
        [Fact]
        public void AdminRecordsOfTheFeedBecomeAuditDataAndADump()
        {
            Office365StandIn.EnsureStarted();
            AuditHarness.Reset(Office365StandIn.Domain);
            AuditHarness harness = new AuditHarness();
            harness.Run(Office365StandIn.DomainInfo());

            ExchangeAuditFinishEventArgs done = Assert.Single(harness.Admin);
            Assert.True(done.Success, done.ErrorString);
            AuditO365Result mailbox = Assert.Single(done.AuditDataList, r => r.CmdletName == "Set-Mailbox");
            Assert.Equal("Mailbox", mailbox.ObjectClass);
            Assert.Equal("Properties Modified", mailbox.Operation);
            Assert.Equal("Alice Admin", mailbox.ObjectPath);
            Assert.Equal("True", mailbox.CommandletParameter["Hide from address Lists"]);
            Assert.Contains("Custom Attribute 1", mailbox.CommandletParameter.Keys);
            AuditO365Result owners = Assert.Single(done.AuditDataList, r => r.Operation == "Owner Modified");
            Assert.Equal("alice;bob", owners.CommandletParameter["Owners"]);
            AuditO365Result state = Assert.Single(done.AuditDataList, r => r.CmdletName == "Set-TransportRule" && r.CommandletParameter.ContainsKey("State"));
            Assert.Equal("Disabled", state.Operation);
            Assert.False(state.SkipRecord);
            // the rule's second change, made in the same second as the first, is marked as a possible repeat
            AuditO365Result senders = Assert.Single(done.AuditDataList, r => r.CommandletParameter.ContainsKey("Apply This Rule If Sender Address Includes"));
            Assert.Equal("invoice", senders.CommandletParameter["Apply This Rule If Sender Address Includes"]);
            Assert.True(senders.SkipRecord);
            Assert.Contains("Mark As Spam(NDR Backscatter)", Assert.Single(done.AuditDataList, r => r.CmdletName == "Set-HostedContentFilterPolicy").CommandletParameter.Keys);
            Assert.DoesNotContain(done.AuditDataList, r => r.Identity == "Carol Clerk");   // system's own change

            string dump = Assert.Single(Directory.GetFiles(AuditHarness.DumpFolder(Office365StandIn.Domain, "DT_INST_FAILD"), "*.xml"));
            XmlDocument xml = new XmlDocument();
            xml.Load(dump);
            Assert.Equal(done.AuditDataList.Count, xml.SelectNodes("/AuditData/AuditInfo").Count);
            Assert.Equal("Owner Modified", xml.SelectSingleNode("/AuditData/AuditInfo[CmdletName='Set-DistributionGroup' and Operation='Owner Modified']/Operation").InnerText);

            harness.Run(Office365StandIn.DomainInfo());
            Assert.Empty(harness.Admin[1].AuditDataList);
        }

        [Fact]
        public void AProcessedIdsCacheThatCannotOpenLeavesTheAuditRunning()
        {
            Office365StandIn.EnsureStarted();
            AuditHarness.Reset(Office365StandIn.Domain);
            string cache = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\ProcessedDb\\" + Office365StandIn.Domain + "Audit.Exchange.exch";
            Directory.CreateDirectory(cache);   // a folder where the cache file should be
            try
            {
                AuditHarness harness = new AuditHarness();
                harness.Run(Office365StandIn.DomainInfo());
                ExchangeAuditFinishEventArgs done = Assert.Single(harness.Admin);
                Assert.True(done.Success, done.ErrorString);
                Assert.Contains(done.AuditDataList, r => r.CmdletName == "Set-Mailbox");
            }
            finally
            {
                Directory.Delete(cache);
            }
        }

        [Fact]
        public void ExcludedMailboxesAreLeftOutAndAnEmptyExclusionLeavesAllIn()
        {
            Office365StandIn.EnsureStarted();
            SourceDomainInfo info = Office365StandIn.DomainInfo();
            info.MailboxesToAuditSelectionRule = MailboxesToAuditSelectionRule.AllButExcludingSelected;
            foreach (string[] excluded in new[] { new[] { "Alice Admin", "Bob Builder" }, new string[0] })
            {
                AuditHarness.Reset(info.DomainName);
                info.MailboxesToAudit = excluded.ToList();
                AuditHarness harness = new AuditHarness();
                harness.Run(info);
                Assert.Equal(excluded.Length == 0, Assert.Single(harness.Admin).AuditDataList.Any(r => r.CmdletName == "Set-Mailbox"));
            }
        }

        [Fact]
        public void AWrongOrMissingSecretEndsTheAuditUnsuccessfully()
        {
            Office365StandIn.EnsureStarted();
            TokenCache.DefaultShared.Clear();
            AuditHarness harness = new AuditHarness();
            harness.Run(Office365StandIn.DomainInfo(secret: "not-the-secret"));
            ExchangeAuditFinishEventArgs done = Assert.Single(harness.Admin);
            Assert.False(done.Success);
            Assert.Contains("AADSTS7000215", done.ErrorString);

            // with no secret at all the audit does not start
            const string domain = "fabrikam-selected.onmicrosoft.com";
            AuditHarness.Reset(domain);
            Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Common.RegistryDefaultExchDomainsList + "\\" + domain + "\\AG_COMM").Close();
            AuditHarness missing = new AuditHarness();
            missing.Run(Office365StandIn.DomainInfo(domain, secret: null));
            Assert.Empty(missing.Admin);
            Assert.Equal("Connection failed reason : domain name or client id or secret key value empty", SqlServerStandIn.RegistryValue(domain, "AG_COMM", "AG_COMM_FAILED"));
        }
    }
}
