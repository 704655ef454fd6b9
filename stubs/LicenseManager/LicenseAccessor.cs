// Stand-in for the suite's licence manager (CommonLicenseMgrCs.LicenseAccessor).
// The real licence manager is the suite's own product and is not here; this stand-in always
// refuses: it knows of no support contract, so it gives no valid support expiry date.
namespace CommonLicenseMgrCs
{
    public class LicenseAccessor
    {
        public string SupportExpiry()
        {
            return string.Empty;
        }
    }
}
