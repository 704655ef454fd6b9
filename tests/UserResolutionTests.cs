using System.IO;
using System.Windows.Forms;
using Xunit;

namespace ExchBGCS.Tests
{
    public class UserResolutionTests
    {
        [Fact]
        public void UsersOfAllGraphPagesResolveFromTheirSid()
        {
            Office365StandIn.EnsureStarted();
            string tenant = "users-" + Office365StandIn.Domain;
            File.Delete(Path.GetDirectoryName(Application.ExecutablePath) + "\\ProcessedDb\\" + tenant);
            ExchangeAuditOffice365.CSqlLiteHandlerResolveUserId cache = new ExchangeAuditOffice365.CSqlLiteHandlerResolveUserId(tenant);
            try
            {
                new ExchangeAuditOffice365.CWebHook().FillAllUserInformation(Office365StandIn.Domain, Office365StandIn.ClientId, Office365StandIn.Secret, ref cache);

                // carol is on the first page of two, the service account on the second
                Assert.Equal("carol@fabrikam.onmicrosoft.com", cache.GetResolvedSid("S-1-12-1-764374170-1331510094-2340297356-62693535"));
                Assert.Equal("svc-backup@fabrikam.onmicrosoft.com", cache.GetResolvedSid("S-1-12-1-1050312107-1248742495-2626628509-80589216"));
                Assert.Equal("S-1-12-1-1-2-3-4", cache.GetResolvedSid("S-1-12-1-1-2-3-4"));
            }
            finally
            {
                cache.CloseDatabase();
            }

            // a sign-in that fails is logged
            Microsoft.IdentityModel.Clients.ActiveDirectory.TokenCache.DefaultShared.Clear();
            ErrorAndLog log = new ErrorAndLog(System.DateTime.Now, true);
            ExchangeAuditOffice365.CSqlLiteHandlerResolveUserId refusedCache = new ExchangeAuditOffice365.CSqlLiteHandlerResolveUserId("refused-" + tenant);
            new ExchangeAuditOffice365.CWebHook { m_errorAndLog = log }.FillAllUserInformation(Office365StandIn.Domain, Office365StandIn.ClientId, "not-the-secret", ref refusedCache);
            refusedCache.CloseDatabase();
            Assert.Contains("FillAllUserInformation", File.ReadAllText(log.CurrentLogFilePath));
        }
    }
}
