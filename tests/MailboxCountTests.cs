using System;
using System.Reflection;
using System.Runtime.Serialization;
using Xunit;

namespace ExchBGCS.Tests
{
    public class MailboxCountTests
    {
        [Fact]
        public void ValidateCredentialsCountsTheTenantsMailboxes()
        {
            Office365StandIn.EnsureStarted();
            Form1 form = (Form1)FormatterServices.GetUninitializedObject(typeof(Form1));
            MethodInfo validate = typeof(Form1).GetMethod("ValidateCredentials", BindingFlags.NonPublic | BindingFlags.Instance);
            ErrorAndLog log = new ErrorAndLog(DateTime.Now, false);
            long count = (long)validate.Invoke(form, new object[] { Office365StandIn.ClientId, Office365StandIn.Secret, Office365StandIn.Domain, log });
            Assert.Equal(3, count);

            TargetInvocationException refused = Assert.Throws<TargetInvocationException>(() =>
                validate.Invoke(form, new object[] { Office365StandIn.ClientId, Office365StandIn.Secret, "nowhere.onmicrosoft.com", log }));
            Assert.Contains("AADSTS90002", refused.InnerException.Message);
        }
    }
}
