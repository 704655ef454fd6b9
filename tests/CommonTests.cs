using System;
using System.IO;
using System.Reflection;
using System.Text;
using CommonLicenseMgrCs;
using Xunit;

namespace ExchBGCS.Tests
{
    public class CommonTests
    {
        [Fact]
        public void SupportIsExpiredWithTheLicenceManagerAloneAndWithLicenceFiles()
        {
            string folder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string licenceFile = Path.Combine(folder, "LCILPEL.txt");
            string modifyFile = Path.Combine(folder, "MSCilpel.txt");
            File.Delete(licenceFile);
            File.Delete(modifyFile);
            Assert.True(Common.GetIfSupportExpired(new LicenseAccessor()));
            try
            {
                string future = DateTime.Now.AddYears(1).ToOADate().ToString(System.Globalization.CultureInfo.InvariantCulture);
                File.WriteAllText(licenceFile, "CILPEL\r\n" + Common.EncryptStringNew(future), Encoding.Unicode);
                File.WriteAllText(modifyFile, Common.EncryptStringNew(DateTime.Now.ToOADate().ToString(System.Globalization.CultureInfo.InvariantCulture)), Encoding.Unicode);
                Assert.True(Common.GetIfSupportExpired(new LicenseAccessor()));
                File.Delete(modifyFile);
                Assert.True(Common.GetIfSupportExpired(new LicenseAccessor()));
                Assert.False(File.Exists(modifyFile));
            }
            finally
            {
                File.Delete(licenceFile);
                File.Delete(modifyFile);
            }
        }

        [Fact]
        public void StringEncryptionsRoundTrip()
        {
            string secret = "S3cr3t-Key_42~ok";
            Assert.NotEqual(secret, Common.EncryptStringNew(secret));
            Assert.Equal(secret, Common.DecryptStringNew(Common.EncryptStringNew(secret)));
            Assert.Equal(secret, Common.DecyptString(Common.EncryptString(secret)));
        }
    }
}
