/*
 * Static helpers for building SQL Server connection strings, reading and writing status values
 * under a fixed HKLM key chain, two pairs of reversible hex string transforms, and a
 * support-expiry check. GetIfSupportExpired ties several of these together. It reads two text
 * files beside the entry assembly, turns their lines back into numbers with DecryptStringNew,
 * compares the license accessor's parsed expiry date with the current time, and may write a file
 * with EncryptStringNew. The registry helpers choose the Wow6432Node tree on 64-bit Windows, and
 * RegistryDefaultExchDomainsList makes the same choice.
 */
#region NameSpaces
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.Text;
using CommonLicenseMgrCs;
using System.Globalization;
#endregion
namespace ExchBGCS
{
    public class Common
    {
        public static string DefaultO365EndPointUri = "https://ps.outlook.com/PowerShell-LiveID?PSVersion=2.0";
        /// <summary>
        /// Full path of the entry assembly file, not its folder, so callers that need a folder must
        /// go up from it.
        /// </summary>
        public static string ExecutionPath { get { return Assembly.GetEntryAssembly().Location; } }
        public static string DefaultO365SchemaUri = @"http://schemas.microsoft.com/powershell/Microsoft.Exchange";
       
        public static string AlterUrlToFileName(string urlString)
        {
            string fileName = urlString;
            if (urlString.ToLower().Contains(@"://"))
            {
                fileName = urlString.Substring(urlString.IndexOf(@"://") + 3);
            }
            fileName = fileName.Replace("/", "");
            return fileName;
        }
        /// <summary>
        /// Creates the chain SysazoAuditor Suite\SysazoAuditor Suite\UCEDT as needed, under
        /// HKLM\SOFTWARE\Wow6432Node on 64-bit Windows or HKLM\Software otherwise, and stores the
        /// value there as a string. CreateSubKey leaves existing keys in place, so repeated calls
        /// only overwrite the value. Any failure, such as no write access to HKLM, is swallowed and
        /// reported as false.
        /// </summary>
        public static bool WriteStatusintoRegistry(string strKeyName, string strKeyValue)
        {
            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    RegistryKey Key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node", true);
                    Key.CreateSubKey("SysazoAuditor Suite");
                    RegistryKey baseKey = Key.OpenSubKey(@"SysazoAuditor Suite", true);
                    baseKey.CreateSubKey("SysazoAuditor Suite");
                    RegistryKey stKey = baseKey.OpenSubKey(@"SysazoAuditor Suite", true);
                    stKey.CreateSubKey("UCEDT");
                    RegistryKey enKey3 = stKey.OpenSubKey(@"UCEDT", true);
                    enKey3.SetValue(strKeyName, strKeyValue);
                }
                else
                {
                    RegistryKey Key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software", true);
                    Key.CreateSubKey("SysazoAuditor Suite");
                    RegistryKey baseKey = Key.OpenSubKey(@"SysazoAuditor Suite", true);
                    baseKey.CreateSubKey("SysazoAuditor Suite");
                    RegistryKey stKey = baseKey.OpenSubKey(@"SysazoAuditor Suite", true);
                    stKey.CreateSubKey("UCEDT");
                    RegistryKey enKey3 = stKey.OpenSubKey(@"UCEDT", true);
                    enKey3.SetValue(strKeyName, strKeyValue);
                }
                return true;
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Walks the same key chain as WriteStatusintoRegistry. A missing key or value breaks the
        /// chain with an exception that is swallowed, so the caller gets an empty string, the same
        /// result as a stored empty value.
        /// </summary>
        public static string ReadStatusFromRegistry(string strKeyName)
        {
            string Key = "";
            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    return Key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node", true).OpenSubKey("SysazoAuditor Suite").OpenSubKey("SysazoAuditor Suite").OpenSubKey("UCEDT").GetValue(strKeyName).ToString();
                }
                else
                {
                    return Key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software", true).OpenSubKey("SysazoAuditor Suite").OpenSubKey("SysazoAuditor Suite").OpenSubKey("UCEDT").GetValue(strKeyName).ToString();
                }
            }
            catch (Exception) { }
            return Key;
        }

        /// <summary>
        /// XORs each character with 9000, keeps only the low byte, and writes it as two uppercase
        /// hex digits. It then reverses the whole string, so the output is always twice the input
        /// length. Characters above 255 lose their high byte, so DecryptStringNew returns different
        /// characters for them.
        /// </summary>
        public static string EncryptStringNew(string input)
        {
            int intInput = input.Length;

            string encrypted = String.Empty;

            for (int i = 0; i < intInput; i++)
            {
                byte enc = (byte)(input[i] ^ 9000);

                encrypted += enc.ToString("X2");
            }

            encrypted = new string(encrypted.Reverse().ToArray());
            return encrypted;
        }

        /// <summary>
        /// Reverses EncryptStringNew: it restores the digit order, then consumes two hex digits at
        /// a time, XORs each byte with 9000 and keeps the low 8 bits as a character. With an odd
        /// length, the last single digit is parsed alone. Non-hex text makes Convert.ToByte throw,
        /// and that exception is not caught here or in GetIfSupportExpired.
        /// </summary>
        public static string DecryptStringNew(string input)
        {
            input = new string(input.Reverse().ToArray());

            string decrypted = "";
            while (input.Length > 0)
            {
                string byteCombined = (input.Length > 1 ? input.Substring(0, 2) : input);

                input = (input.Length > 2 ? input.Substring(2) : "");

                byte dec = (byte)(Convert.ToByte(byteCombined, 16) ^ 9000);
                decrypted += ((char)dec).ToString();
            }
            return decrypted;
        }

        /// <summary>
        /// Reads a date number from LCILPEL.txt and a stored number from the first line of
        /// MSCilpel.txt. Both files are UTF-16 and decoded with DecryptStringNew. If MSCilpel.txt
        /// is absent, it checks the accessor's expiry date and, while support is valid, creates
        /// MSCilpel.txt from the license value. If MSCilpel.txt is present, a zero on either side
        /// counts as expired. The date is rechecked only when the license value is greater than the
        /// stored one.
        /// </summary>
        public static bool GetIfSupportExpired(LicenseAccessor licenseAccessor)
        {
            bool supportExpired = false;

            string strExecutionFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            string licenseFilePath = strExecutionFolder + Path.DirectorySeparatorChar + "LCILPEL.txt";
                 
            double licenseDate = 0;
            string strLicenseDate = "";

            // Lines up to and including the marker line are skipped, and every later line is
            // decoded and parsed, so the last one wins. A line that fails to parse resets
            // licenseDate to 0, because TryParse writes 0 on failure.
            if (File.Exists(licenseFilePath))
            {
                bool status = false;
                foreach (var line in File.ReadAllLines(licenseFilePath, Encoding.Unicode))
                {
                    if (line.Contains("CILPEL"))
                    {
                        status = true;
                    }
                    else if (status)
                    {
                        char[] charToTrim = { '\r', '\n', ' ' };
                        line.Trim(charToTrim);
                        strLicenseDate = DecryptStringNew(line);
                        double.TryParse(strLicenseDate, NumberStyles.Number, CultureInfo.InvariantCulture, out licenseDate);
                        if (double.IsNaN(licenseDate) || double.IsInfinity(licenseDate))
                        {
                            licenseDate = 0;
                        }
                    }
                }
            }

            string modifyDataFilePath = strExecutionFolder + Path.DirectorySeparatorChar + "MSCilpel.txt";
            double lastModifyDatetime = 0;
            // The break means only the first line is read; an empty file leaves lastModifyDatetime
            // at 0.
            if (File.Exists(modifyDataFilePath))
            {
                string[] lines = File.ReadAllLines(modifyDataFilePath, Encoding.Unicode);
                foreach (string line in lines)
                {
                    char[] charToTrim = { '\r', '\n', ' ' };
                    line.Trim(charToTrim);
                    string sDecryptString = DecryptStringNew(line);
                    double.TryParse(sDecryptString, NumberStyles.Number, CultureInfo.InvariantCulture, out lastModifyDatetime);
                    if (double.IsNaN(lastModifyDatetime) || double.IsInfinity(lastModifyDatetime))
                    {
                        lastModifyDatetime = 0;
                    }
                    break;
                }
            }

            // Without a stored copy, the accessor's date decides first; the license value is then
            // stored for later runs.
            if (!File.Exists(modifyDataFilePath))
            {
                string supportExpirationDate = licenseAccessor.SupportExpiry();
                CultureInfo culture = new CultureInfo("en-US");
                culture = CultureInfo.CurrentCulture;
                DateTime licenseFileModifiedDT;

                // Tries every date/time pattern of the current culture plus two fixed day-first
                // patterns, one 24-hour and one with the AM/PM designator before the time. The two
                // markers are replaced with AM and PM so that parsing with the invariant culture
                // accepts them.
                List<string> formats = new List<string>();
                formats = culture.DateTimeFormat.GetAllDateTimePatterns().ToList();

                if (!formats.Contains("dd/MM/yyyy HH:mm:ss"))
                    formats.Add("dd/MM/yyyy HH:mm:ss");

                string actualSupportExpirationDate = supportExpirationDate.Replace("上午", "AM").Replace("下午", "PM");

                if (!formats.Contains("dd/MM/yyyy tt hh:mm:ss"))
                    formats.Add("dd/MM/yyyy tt hh:mm:ss");

                // If no pattern matches, TryParseExact yields DateTime.MinValue, which lies in the
                // past, so an unreadable expiry date counts as expired. Example: an expiry one day
                // ahead gives a diff of about -24 hours, TotalHours is not positive, and support
                // is still valid.
                DateTime.TryParseExact(actualSupportExpirationDate, formats.ToArray(), CultureInfo.InvariantCulture, DateTimeStyles.None, out licenseFileModifiedDT);
                TimeSpan diff;
                diff = System.DateTime.Now.Subtract(licenseFileModifiedDT);
                if (diff.TotalHours > 0)
                {
                    supportExpired = true;
                }
                else
                {
                    // A zero value means LCILPEL.txt was missing, had no line after the marker, or
                    // its last line did not parse; that counts as expired even when the accessor's
                    // date is still ahead.
                    if (licenseDate == 0)
                        supportExpired = true;
                    else
                    {
                        string encryptedS = Common.EncryptStringNew(strLicenseDate);

                        string tempFile = strExecutionFolder + Path.DirectorySeparatorChar + "Temp";
                        if (!Directory.Exists(tempFile))
                        {
                            Directory.CreateDirectory(tempFile);
                        }
                        // The value is written under Temp first and then copied into place. On any
                        // failure the temporary file is removed and the method still reports
                        // support as valid.
                        try
                        {
                            string tempFilePath = strExecutionFolder + Path.DirectorySeparatorChar + "Temp" + Path.DirectorySeparatorChar + "MSCilpel.txt";
                            string StoreFilePath = strExecutionFolder + Path.DirectorySeparatorChar + "MSCilpel.txt";
                            File.WriteAllText(tempFilePath, encryptedS, Encoding.Unicode);
                            File.Copy(tempFilePath, StoreFilePath, false);
                            File.Delete(tempFilePath);
                        }
                        catch
                        {
                            if (File.Exists(strExecutionFolder + Path.DirectorySeparatorChar + "Temp" + Path.DirectorySeparatorChar + "MSCilpel.txt"))
                            {
                                File.Delete(strExecutionFolder + Path.DirectorySeparatorChar + "Temp" +
                                Path.DirectorySeparatorChar + "MSCilpel.txt");
                            }
                        }
                    }
                }
            }
            else
            {
                // Example: a license value of 5 with a stored 3 triggers the date recheck, while 3
                // with a stored 3 returns false without asking the accessor.
                if (lastModifyDatetime == 0)
                {
                    supportExpired = true;
                }
                else if (licenseDate == 0)
                    supportExpired = true;
                else if (licenseDate > lastModifyDatetime)
                {
                    string supportExpirationDate = licenseAccessor.SupportExpiry();
                    CultureInfo culture = new CultureInfo("en-US");
                    culture = CultureInfo.CurrentCulture;
                    DateTime licenseFileModifiedDT;

                    List<string> formats = new List<string>();
                    formats = culture.DateTimeFormat.GetAllDateTimePatterns().ToList();

                    if (!formats.Contains("dd/MM/yyyy HH:mm:ss"))
                        formats.Add("dd/MM/yyyy HH:mm:ss");

                    string actualSupportExpirationDate = supportExpirationDate.Replace("上午", "AM").Replace("下午", "PM");

                    if (!formats.Contains("dd/MM/yyyy tt hh:mm:ss"))
                        formats.Add("dd/MM/yyyy tt hh:mm:ss");

                    DateTime.TryParseExact(actualSupportExpirationDate, formats.ToArray(), CultureInfo.InvariantCulture, DateTimeStyles.None, out licenseFileModifiedDT);
                    TimeSpan diff;
                    diff = System.DateTime.Now.Subtract(licenseFileModifiedDT);
                    if (diff.TotalHours > 0)
                    {
                        supportExpired = true;
                    }
                    else
                    {
                        string encryptedS = Common.EncryptStringNew(strLicenseDate);

                        string tempFile = strExecutionFolder + Path.DirectorySeparatorChar + "Temp";
                        if (!Directory.Exists(tempFile))
                        {
                            Directory.CreateDirectory(tempFile);
                        }
                        try
                        {
                            string tempFilePath = strExecutionFolder + Path.DirectorySeparatorChar + "Temp" + Path.DirectorySeparatorChar + "MSCilpel.txt";
                            string StoreFilePath = strExecutionFolder + Path.DirectorySeparatorChar + "MSCilpel.txt";
                            File.WriteAllText(tempFilePath, encryptedS, Encoding.Unicode);
                            File.Copy(tempFilePath, StoreFilePath, false);
                            File.Delete(tempFilePath);
                        }
                        catch
                        {
                            if (File.Exists(strExecutionFolder + Path.DirectorySeparatorChar + "Temp" +
                                Path.DirectorySeparatorChar + "MSCilpel.txt"))
                            {
                                File.Delete(strExecutionFolder + Path.DirectorySeparatorChar + "Temp" +
                                Path.DirectorySeparatorChar + "MSCilpel.txt");
                            }
                        }
                    }
                }
            }
            return supportExpired;
        }

        /// <summary>
        /// An empty or null user name selects Windows integrated security and ignores the password;
        /// otherwise SQL authentication uses the given user and password.
        /// </summary>
        public static string GetConnectionString(string serverName, string databaseName, string userName, string password)
        {
            System.String result = System.String.Empty;
            System.Boolean WindowsServer = false;
            if (string.IsNullOrEmpty(userName))
            {
                WindowsServer = true;
            }
            SqlConnectionStringBuilder strBuilder = new SqlConnectionStringBuilder();
            strBuilder.DataSource = serverName;
            strBuilder.InitialCatalog = databaseName;
            if (WindowsServer)
            {
                strBuilder.IntegratedSecurity = true;
            }
            else
            {
                strBuilder.UserID = userName;
                strBuilder.Password = password;
            }
            result = strBuilder.ConnectionString;
            if (WindowsServer)
            {
                result = result.Replace("Integrated Security=true", "Integrated Security=SSPI");
            }
            return result;
        }

        /// <summary>
        /// Same rules as GetConnectionString, but it always targets the Master database.
        /// </summary>
        public static string GetMasterConnectionString(string serverName, string userName, string password)
        {
            System.String result = System.String.Empty;
            System.Boolean WindowsServer = false;
            if (string.IsNullOrEmpty(userName))
            {
                WindowsServer = true;
            }
            SqlConnectionStringBuilder strBuilder = new SqlConnectionStringBuilder();
            strBuilder.DataSource = serverName;
            strBuilder.InitialCatalog = "Master";
            if (WindowsServer)
            {
                strBuilder.IntegratedSecurity = true;
            }
            else
            {
                strBuilder.UserID = userName;
                strBuilder.Password = password;
            }
            result = strBuilder.ConnectionString;
            if (WindowsServer)
            {
                result = result.Replace("Integrated Security=true", "Integrated Security=SSPI");
            }
            return result;
        }
       
        /// <summary>
        /// XORs each character with 9000, writes the result in hex with any leading '2' and '3'
        /// digits trimmed, and reverses the whole string. The number of digits per character
        /// depends on what is left after trimming.
        /// </summary>
        public static string EncryptString(string plainString)
        {
            string str = "";
            string hex = "";
            string encryptedString = plainString;
            for (int i = 0; i < encryptedString.Length; i++)
            {
                int val = Convert.ToInt32((char)(Convert.ToInt64(encryptedString[i]) ^ 9000));
                string t = (val).ToString("X").TrimStart("23".ToCharArray());
                hex += t;
            }
            foreach (var s in hex.Reverse())
            {
                str += s.ToString();
            }

            return str;
        }

        /// <summary>
        /// Reverses the input and reads two hex digits at a time. Each pair is XORed with 9000 and
        /// cut to one byte, then converted from the system default code page to UTF-16. The first,
        /// low byte of that result becomes the character. With an odd length, the last Substring(0,
        /// 2) throws.
        /// </summary>
        public static string DecyptString(string inputString)
        {
            string str = "";
            string hex = "";
            foreach (var val in inputString.Reverse())
            {
                hex += val.ToString();
            }
            while (hex.Length != 0)
            {
                string t = hex.Substring(0, 2);
                hex = hex.Substring(2);
                Int32 val = Convert.ToInt32(Convert.ToInt64(t, 16));
                val = val ^ 9000;
                byte[] bval = new byte[1];
                bval[0] = (byte)val;
                byte[] inpbytes = Encoding.Convert(Encoding.Default, Encoding.Unicode, bval);
                str += Convert.ToChar(inpbytes[0]).ToString();
            }
            return str;
        }

        /// <summary>
        /// HKLM-relative path of the per-domain Exchange Online keys, beside the UCEDT key and
        /// chosen by the same 64-bit test. ErrorAndLog appends a domain and an operation name to
        /// it.
        /// </summary>
        public static string RegistryDefaultExchDomainsList
        {
            get
            {
                if (Environment.Is64BitOperatingSystem)
                    return @"SOFTWARE\Wow6432Node\SysazoAuditor Suite\SysazoAuditor Suite\ExchOnlineDomainsList";
                else
                    return @"Software\SysazoAuditor Suite\SysazoAuditor Suite\ExchOnlineDomainsList";
            }
        }
        
    }
}
