using System;
using System.Diagnostics;
using System.IO;

namespace ExchBGCS.Tests
{
    /// <summary>
    /// Starts stubs/Office365 once for the whole run with tests/data/tenant.json, makes Mono trust its CA
    /// (cert-sync --user, under the run's own HOME) and points https_proxy at it.
    /// </summary>
    static class Office365StandIn
    {
        public const string Domain = "fabrikam.onmicrosoft.com";
        public const string ClientId = "6f1d3c2a-5b7e-4e0f-9a41-2c8d7e6b5a10";
        public const string Secret = "app-secret-1";

        static readonly Lazy<int> s_Port = new Lazy<int>(Start);

        public static void EnsureStarted() { _ = s_Port.Value; }

        static int Start()
        {
            string folder = TestPaths.NewScratchFolder();
            int port = TestPaths.StartStandIn("Office365", "--tenant \"" + Path.Combine(TestPaths.RepoFolder, "tests/data/tenant.json")
                + "\" --ca-dir \"" + folder + "\"", Path.Combine(folder, "office365.log"));

            ProcessStartInfo trust = new ProcessStartInfo("cert-sync", "--quiet --user \"" + Path.Combine(folder, "ca.pem") + "\"") { UseShellExecute = false };
            using (Process certSync = Process.Start(trust))
                certSync.WaitForExit();
            Environment.SetEnvironmentVariable("https_proxy", "http://127.0.0.1:" + port);
            return port;
        }

        /// <summary>A licensed domain of the tenant, as RegistryUtility.GetSourceDomainInfo fills it.</summary>
        public static SourceDomainInfo DomainInfo(string domain = Domain, string secret = Secret)
        {
            return new SourceDomainInfo
            {
                DomainName = domain,
                Modern_DomainName = domain,
                ClientID = ClientId,
                SecretKey = secret,
                LicenseExists = true,
                m_strUrl = "manage.office.com",
                MailboxesToAuditSelectionRule = MailboxesToAuditSelectionRule.AllMailboxes,
                MailboxesToAudit = new System.Collections.Generic.List<string>(),
                ObjectToAuditSelectionRule = ObjectToAuditSelectionRule.AllObjects,
                ObjectsToAudit = new System.Collections.Generic.List<string>(),
                StartDate = "12/01/2026 00:00:00",
                EndDate = "12/31/2026 00:00:00",
            };
        }
    }
}
