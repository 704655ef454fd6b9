/*
 * Reads and writes per-domain collection settings in the local machine registry under the path in
 * Common.RegistryDefaultExchDomainsList, where each domain is a subkey named after the domain.
 * GetDomainList lists those subkeys, and GetSourceDomainInfo gathers one domain's license state,
 * cleanup times, credentials, audit selections and database connection into a SourceDomainInfo.
 * Paired Get/Set methods keep the collection windows and last-record markers for two separate
 * streams: a plain one and one whose value names end in MBA. Most methods catch their own
 * exceptions, log them through the supplied ErrorAndLog and return a default value, so a caller
 * gets a fallback rather than an exception. Each setter opens its own writable handle, to the
 * domain key or, for the mailbox count, to its MailboxesToAudit subkey.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Linq;
using System.Security;
using System.Globalization;
using System.IO;
using CommonLicenseMgrCs;

namespace ExchBGCS
{
    /// <summary>
    /// Nearly all members are static, so the class works without an instance; the constructor only
    /// matters for seeding the shared logger.
    /// </summary>
    public class RegistryUtility
    {
        /// <summary>
        /// Overwrites the static logger shared by every instance and every static call, so the most
        /// recently constructed instance decides which logger GetMaxThreadCount uses.
        /// </summary>
        public RegistryUtility(ErrorAndLog errorAndLog)
        {
            m_ErrorAndLog = errorAndLog;
        }
        /// <summary>
        /// Maps the text stored for the object selection combo to the rule enum; only the two
        /// exact, case-sensitive strings match, and anything else, including an empty string, means
        /// all objects.
        /// </summary>
        private static ObjectToAuditSelectionRule GetObjectRuleEnumFromString(string mailboxToAuditString)
        {

            // A plain string switch compares ordinally, so a stored value with different casing or
            // extra spaces falls through to the default.
            switch (mailboxToAuditString)
            {

                case "All but Excluding Selected":
                    return ObjectToAuditSelectionRule.AllButExcludingSelected;
                case "Selected Only":
                    return ObjectToAuditSelectionRule.SelectedOnly;
                default:
                    return ObjectToAuditSelectionRule.AllObjects;
            }
        }
        /// <summary>
        /// Same mapping as the object version, but for mailboxes; unknown or empty text becomes
        /// AllMailboxes.
        /// </summary>
        private static MailboxesToAuditSelectionRule GetMailboxRuleEnumFromString(string mailboxToAuditString)
        {

            switch (mailboxToAuditString)
            {

                case "All but Excluding Selected":
                    return MailboxesToAuditSelectionRule.AllButExcludingSelected;
                case "Selected Only":
                    return MailboxesToAuditSelectionRule.SelectedOnly;
                default:
                    return MailboxesToAuditSelectionRule.AllMailboxes;
            }
        }
        /// <summary>
        /// Static despite the instance constructor, so it is shared process-wide; it stays null
        /// until a constructor or GetMaxThreadCount assigns it.
        /// </summary>
        private static ErrorAndLog m_ErrorAndLog { get; set; }
        /// <summary>
        /// Returns the configured worker thread count, or 2 when the key or value is absent or the
        /// value is not an integer.
        /// </summary>
        public static int GetMaxThreadCount(ErrorAndLog errorAndLog)
        {
            int nMaxThread = 2;
            try
            {
                // Builds a sibling key of the domain list: with a base path of
                // Root\ExchOnlineDomainsList, the Replace gives Root\, TrimEnd drops the backslash
                // and the result is Root\TOTAL_THREADS.
                string strSubKey = Common.RegistryDefaultExchDomainsList.Replace("ExchOnlineDomainsList", "").TrimEnd('\\') + "\\" + "TOTAL_THREADS";
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(strSubKey))
                {
                    // If the key does not exist, key is null and this call throws; the catch logs
                    // the error and the default of 2 is returned.
                    if (key.GetValueNames().Contains("TOTAL_THREADS"))
                    {
                        // A value such as "8" gives 8; a non-numeric value such as "eight" keeps
                        // the current default of 2.
                        nMaxThread = int.TryParse(key.GetValue("TOTAL_THREADS", null).ToString(), out int threadCount) ? threadCount : nMaxThread;
                    }
                }
            }
            catch (Exception exe)
            {
                // Falls back to the caller's logger only when no instance has set the shared one,
                // and keeps that logger for later calls.
                if (m_ErrorAndLog == null) {
                    m_ErrorAndLog = errorAndLog;
                }
                m_ErrorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetMaxThreadCount", DateTime.Now, exe.Message, exe.StackTrace);

            }
            return nMaxThread;
        }
        /// <summary>
        /// Returns the polling interval in minutes from the domain list key, defaulting to 5.
        /// </summary>
        public static int GetWaitInterval(ErrorAndLog errorAndLog)
        {
            int waitIntervalMinutes = 5;
            try
            {
                string strSubKey = Common.RegistryDefaultExchDomainsList;
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(strSubKey))
                {
                   // If the value is missing, GetValue returns null and ToString throws, so the
                   // catch logs it and 5 is kept; a non-numeric string also keeps 5.
                   waitIntervalMinutes = int.TryParse(key.GetValue("m_strTimeIntervel", null).ToString(), out int minutes) ? minutes : waitIntervalMinutes;
                }
            }
            catch (Exception exe)
            {  
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetWaitInterval", DateTime.Now, exe.Message, exe.StackTrace);

            }
            return waitIntervalMinutes;
        }
        /// <summary>
        /// Returns the stored marker string as written by SetLastModifiedRecordTime, without
        /// parsing it; an empty string means no marker or a read error.
        /// </summary>
        public static string GetLastModifiedRecordTime(string domainName, ErrorAndLog errorAndLog)
        {
            String strLastModifyDateTime = string.Empty;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultExchDomainsList + "\\" + domainName))
                {
                    // Checking the name first avoids calling ToString on the null that GetValue
                    // returns for an absent value.
                    if (key.GetValueNames().Contains("LastModifiedRecordTime"))
                    {
                        strLastModifyDateTime = key.GetValue("LastModifiedRecordTime").ToString();
                    }
                    key.Close();
                }
             
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetLastModifiedRecordTime", DateTime.Now, ex.Message, ex.StackTrace);
            }
            return strLastModifyDateTime; 
        }
        /// <summary>
        /// Stores the marker as a string value on the domain key; if the domain subkey does not
        /// exist, OpenSubKey returns null, SetValue throws and the error is only logged.
        /// </summary>
        public static void SetLastModifiedRecordTime(string domainName, String lastModifiedRecordTime, ErrorAndLog errorAndLog)
        {
        
            try
            {
                // Asking for full control on the whole subtree needs rights to HKLM, so without
                // them the open throws and the write is lost apart from the log entry.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultExchDomainsList + "\\" + domainName, RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl))
                {
                    key.SetValue("LastModifiedRecordTime", lastModifiedRecordTime);
                    key.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "SetLastModifiedRecordTime", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }
        /// <summary>
        /// Each subkey under the domain list root is treated as one configured domain; the result
        /// is empty on failure.
        /// </summary>
        public static List<string> GetDomainList(ErrorAndLog errorAndLog)
        {
            List<string> result = new List<string>();
            try
            {
                string strSubKey = Common.RegistryDefaultExchDomainsList;
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(strSubKey))
                {
                   // Subkey names come back in registry order, with no sorting or de-duplication.
                   result = key.GetSubKeyNames().ToList();
                }

                // Records the number of domains found in the activity log file, which is written
                // only if its folder exists.
                WriteErrorLogsReg("GetDomainList : " + result.Count);

            }
            catch (Exception exe)
            {
           
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetDomainList", DateTime.Now, exe.Message, exe.StackTrace);
            }
            return result;
        }
        /// <summary>
        /// Returns the Status value under the domain's LicInfo subkey, or an empty string when the
        /// key or value is absent.
        /// </summary>
        public static string GetLicenseType(string domainName, ErrorAndLog errorAndLog)
        {
            string strLicense = "";         
            try
            {

                // Registry.GetValue with a full hive path returns null if the key is missing,
                // which makes ToString throw; the catch then leaves the result empty.
                strLicense = Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + Common.RegistryDefaultExchDomainsList + "\\" + domainName + "\\LicInfo", "Status", "").ToString();


             
            }
            catch (Exception exe)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "HasValidLicense", DateTime.Now, exe.Message, exe.StackTrace);
            }
            return strLicense;
        }

        /// <summary>
        /// Appends a message framed by banner lines to a text file, but only when the log folder
        /// already exists; it never creates the folder.
        /// </summary>
        public static void WriteErrorLogsReg(string strLog)
        {
            try
            {
                string NewPath = @"C:\ExchangeOnlineErrorLogs";
                // The folder acts as a switch: deleting it turns this logging off without any
                // settings change.
                if (Directory.Exists(NewPath))
                {
                    NewPath = NewPath + @"\CollectionActivityLogs.txt";
                    string strErrorHead = "-------------------------------Error------------------------\n";
                    strErrorHead += strLog;
                    strErrorHead += "\n-----------------------------Error-----------------------------\n\n";
                    // AppendAllText creates the file on first use and appends after that, opening
                    // and closing it on each call.
                    File.AppendAllText(NewPath, strErrorHead);
                }
            }
            catch (System.Exception)
            {

            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads one string value from a fixed vendor subkey, nested twice and followed by
        /// strSubKeyName, choosing the 32-bit view on 64-bit Windows.
        /// </summary>
        public static string ReadStatusFromRegistry(String strKeyName, String strSubKeyName)
        {
            String str = "";
            try
            {
                // On a 64-bit OS the path is spelled out through Wow6432Node, so it reaches the
                // 32-bit registry view whatever the bitness of this process.
                if (Environment.Is64BitOperatingSystem)
                {
                    // Any missing key in the chain returns null and the next OpenSubKey throws;
                    // the empty catch turns every such failure into an empty result.
                    str = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node", true).OpenSubKey("SysazoAuditor Suite").OpenSubKey("SysazoAuditor Suite").OpenSubKey(strSubKeyName).GetValue(strKeyName).ToString();
                }
                else
                {
                    str = Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("SysazoAuditor Suite").OpenSubKey("SysazoAuditor Suite").OpenSubKey(strSubKeyName).GetValue(strKeyName).ToString();
                }
            }
            catch (Exception)
            {
            }

            return str;
        }

        /// <summary>
        /// Builds the full settings object for one domain; licenseError is cleared first and set
        /// only when the license check fails, in which case the object is returned with
        /// LicenseExists false and no other settings.
        /// </summary>
        public static SourceDomainInfo GetSourceDomainInfo(string domainName, ErrorAndLog errorAndLog, ref string licenseError)
        {

            WriteErrorLogsReg("In get Source Domain Info()");
            SourceDomainInfo sourceDomainInfo = new SourceDomainInfo();
            licenseError = string.Empty;
            bool bIsTrial = false;
            int nUsedUser = 0;
            string strTrial = "";
            string strEncryptedValue = "";
            bool isLicenseAvailable = false;

            // Reads the stored license status and error from the shared vendor key rather than
            // from the domain's own key, so every domain gets the same license result.
            strTrial = ReadStatusFromRegistry("Exchange Online_Stat", "LCILPEL");
            // An empty status is not decrypted and, since it is not "FALSE", is treated as no
            // license.
            if (strTrial != "")
            {
                strTrial = Common.DecryptStringNew(strTrial);
            }
            // Only a decrypted value exactly equal to "FALSE" counts as a usable license; any
            // other text, including an empty string, makes the method report the decrypted error.
            if (strTrial != "FALSE")
            {
                isLicenseAvailable = false;
                strEncryptedValue = ReadStatusFromRegistry("Exchange Online_Err", "LCILPEL");
                strEncryptedValue = Common.DecryptStringNew(strEncryptedValue);
                licenseError = strEncryptedValue;
            }
            else
            {
                isLicenseAvailable = true;

            }

            sourceDomainInfo.DomainName = domainName;
            try
            {
                // Returning here skips the cleanup-time setup and all credential and selection
                // loading, so the caller must check LicenseExists before using those fields.
                if (!isLicenseAvailable)
                {
                    sourceDomainInfo.LicenseExists = false;
                    return sourceDomainInfo;
                }
                if (bIsTrial)
                     sourceDomainInfo.bIsTrial = true;
                else
                    sourceDomainInfo.bIsTrial = false;
                sourceDomainInfo.LicenseExists = true;
                string strSubKey = Common.RegistryDefaultExchDomainsList + "\\" + domainName; 
                // Opened read-only; missing values are written back by the setter methods, which
                // open their own writable handles.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(strSubKey))
                {
                    if (key != null)
                    {
                        string[] valueNames = key.GetValueNames();

                        //Getting Last Records Cleanup Time.
                        DateTime dtCleanUpDate = DateTime.Now;
                        //if key not present with name "DelRecDate", create the key and then parse the value, 
                        //else it's  gives null exception while trying to parse null value.
                        if (valueNames.Contains("DelRecDate"))
                        {
                            // If DelRecDate is present but empty, the current time is stored and
                            // used as the last cleanup, so the cleanup interval effectively starts
                            // now.
                            string strLastCleanTime = key.GetValue("DelRecDate").ToString();
                            if (string.IsNullOrEmpty(strLastCleanTime))
                            {
                                SetLastCleanUpTime(sourceDomainInfo.DomainName, dtCleanUpDate.ToString(), errorAndLog);
                            }
                            else
                            {
                                // A value that cannot be parsed leaves dtCleanUpDate as
                                // DateTime.MinValue, because TryParse sets its out parameter even
                                // when it fails.
                                DateTime.TryParse(strLastCleanTime, out dtCleanUpDate);
                            }
                        }
                        else
                        {
                            // On first run the current time is saved so that later runs find a
                            // value to parse.
                            SetLastCleanUpTime(sourceDomainInfo.DomainName, dtCleanUpDate.ToString(), errorAndLog);
                        }
                        sourceDomainInfo.LastOldRecordsCleanupTime = dtCleanUpDate;

                        //--------MBA Search--------------//
                        DateTime dtCleanUpDateMBA = DateTime.Now;
                        //if key not present with name "DelRecDateMBA", create the key and then parse the value, 
                        //else it's  gives null exception while trying to parse null value.
                        if (valueNames.Contains("DelRecDateMBA"))
                        {
                            // Same first-run and empty-value handling as DelRecDate, for the MBA
                            // stream's cleanup time.
                            string strLastCleanTime = key.GetValue("DelRecDateMBA").ToString();
                            if (string.IsNullOrEmpty(strLastCleanTime))
                            {
                                SetLastCleanUpTimeMBA(sourceDomainInfo.DomainName, dtCleanUpDateMBA.ToString(), errorAndLog);
                            }
                            else
                            {
                                // Parsing uses the current culture, matching how the setter stores
                                // DateTime.Now.ToString.
                                DateTime.TryParse(strLastCleanTime, out dtCleanUpDateMBA);
                            }
                        }
                        else
                        {
                            SetLastCleanUpTimeMBA(sourceDomainInfo.DomainName, dtCleanUpDateMBA.ToString(), errorAndLog);
                        }
                        sourceDomainInfo.LastOldRecordsCleanupTimeMBA = dtCleanUpDateMBA;
                        //-------End---------------//

                        using (RegistryKey globalAdmin = key.OpenSubKey("Globaladmininfo"))
                        {
                            if (globalAdmin != null)
                            {
                                valueNames = globalAdmin.GetValueNames();

                                // The default management host, kept when SubscriptionType is
                                // absent or matches none of the four plan names.
                                sourceDomainInfo.m_strUrl = "manage.office.com";
                                if (valueNames.Contains("SubscriptionType"))
                                {
                                    string strType = globalAdmin.GetValue("SubscriptionType").ToString().Trim();
                                    // Exact, case-sensitive comparisons after Trim; each plan name
                                    // selects a different management host.
                                    if (strType == "Enterprise plan")
                                    {
                                        sourceDomainInfo.m_strUrl = "manage.office.com";
                                    }
                                    if (strType == "GCC government plan")
                                    {
                                        sourceDomainInfo.m_strUrl = "manage-gcc.office.com";
                                    }
                                    if (strType == "GCC High government plan")
                                    {
                                        sourceDomainInfo.m_strUrl = "manage.office365.us";
                                    }
                                    if (strType == "DoD government plan")
                                    {
                                        sourceDomainInfo.m_strUrl = "protection.apps.mil";
                                    }
                                }

                                // Modern credentials are loaded only when all three values exist;
                                // the client ID and secret are stored encrypted and decoded with
                                // Common.DecyptString.
                                if (valueNames.Contains("m_strModernDomainName") && valueNames.Contains("m_strClientID") && valueNames.Contains("m_strSecretKey"))
                                {
                                    sourceDomainInfo.Modern_DomainName = globalAdmin.GetValue("m_strModernDomainName").ToString();
                                    sourceDomainInfo.ClientID = Common.DecyptString(globalAdmin.GetValue("m_strClientID").ToString());
                                    sourceDomainInfo.SecretKey = Common.DecyptString(globalAdmin.GetValue("m_strSecretKey").ToString());
                                }
                                // Basic credentials are loaded separately and need both values;
                                // the user ID is stored as plain text.
                                if (valueNames.Contains("m_strUserID") && valueNames.Contains("m_strPass"))
                                {
                                    sourceDomainInfo.UserName = globalAdmin.GetValue("m_strUserID").ToString();
                                    sourceDomainInfo.Password = Common.DecyptString(globalAdmin.GetValue("m_strPass").ToString());
                                }
                            }

                            if (globalAdmin != null)
                            {
                                // Logs the domain name and client ID joined with no separator.
                                WriteErrorLogsReg("Domain Details :" + sourceDomainInfo.Modern_DomainName + sourceDomainInfo.ClientID);
                                globalAdmin.Close();
                            }
                        }

                        using (RegistryKey mbToAudit = key.OpenSubKey("MailboxesToAudit"))
                        {
                            if (mbToAudit != null)
                            {
                                valueNames = mbToAudit.GetValueNames();
                                // All three values must be present, or the selection rule, list
                                // and count keep their defaults (a null list).
                                if (valueNames.Contains("m_strMBCombo") && valueNames.Contains("strMBSPList")&& valueNames.Contains("strMBSPCount"))
                                {
                                    sourceDomainInfo.MailboxesToAuditSelectionRule = GetMailboxRuleEnumFromString(mbToAudit.GetValue("m_strMBCombo").ToString());
                                    // Mailboxes are stored as one string joined with '*'; an empty
                                    // stored string gives a one-item list holding an empty string.
                                    sourceDomainInfo.MailboxesToAudit = mbToAudit.GetValue("strMBSPList").ToString().Split('*').ToList();

                                    long nMBCount = 0;
                                    // NumberStyles.Number with the invariant culture accepts group
                                    // separators, so "1,200" parses to 1200; a failed parse leaves
                                    // 0.
                                    long.TryParse(mbToAudit.GetValue("strMBSPCount").ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out nMBCount);
                                    sourceDomainInfo.MBSelCount = nMBCount;
                                }
                            }
                            if (mbToAudit != null)
                            {
                                mbToAudit.Close();
                            }
                        }
                        sourceDomainInfo.LicUserCount = nUsedUser;
                        // The subkey name is spelled exactly as it is stored in the registry, so a
                        // lookup with a different spelling would find nothing and leave the object
                        // selections at their defaults.
                        using (RegistryKey objToAudit = key.OpenSubKey("ObjecsToAudit"))
                        {
                            if (objToAudit != null)
                            {
                                valueNames = objToAudit.GetValueNames();
                                // Both values must exist; the object list is '*'-separated like
                                // the mailbox list.
                                if (valueNames.Contains("m_strMBCombo") && valueNames.Contains("strListValues"))
                                {
                                    sourceDomainInfo.ObjectToAuditSelectionRule = GetObjectRuleEnumFromString(objToAudit.GetValue("m_strMBCombo").ToString());
                                    sourceDomainInfo.ObjectsToAudit = objToAudit.GetValue("strListValues").ToString().Split('*').ToList();
                                }
                            }
                            if (objToAudit != null)
                            {
                                objToAudit.Close();
                            }
                        }

                        using (RegistryKey auditDBInfo = key.OpenSubKey("Auditdatabaseinfo"))
                        {
                            if (auditDBInfo != null)
                            {
                                valueNames = auditDBInfo.GetValueNames();
                                // A connection string is built only when server, database, login
                                // and password are all present; otherwise SqlConnectionString
                                // stays null.
                                if (valueNames.Contains("strServerName") && valueNames.Contains("strDBName") && valueNames.Contains("strLogin") && valueNames.Contains("strPassword"))
                                {
                                    string strDBServer = auditDBInfo.GetValue("strServerName").ToString();
                                    string strDBName = auditDBInfo.GetValue("strDBName").ToString();
                                    string strDBUserName = auditDBInfo.GetValue("strLogin").ToString();
                                    // The stored password is encrypted and decoded before
                                    // Common.GetConnectionString builds the connection string.
                                    string strDBPassWordDecrypted = Common.DecyptString(auditDBInfo.GetValue("strPassword").ToString());

                                    sourceDomainInfo.SqlConnectionString = Common.GetConnectionString(strDBServer, strDBName, strDBUserName, strDBPassWordDecrypted);
                                }
                            }
                            if (auditDBInfo != null)
                            {
                                auditDBInfo.Close();
                            }
                        }
                    }

                    // The using block would release the key anyway; this explicit close repeats
                    // that release.
                    if (key != null)
                    {
                        key.Close();
                        key.Dispose();
                    }
                }




            }
            catch (Exception exe)
            {
                // A failure part-way through returns the partly filled object, with LicenseExists
                // already true and the later fields left at their defaults.
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetSourceMailboxInfo", DateTime.Now, exe.Message, exe.StackTrace);
            }
            // Forces a full collection on every call, which adds cost proportional to the managed
            // heap size each time domain info is loaded.
            GC.Collect();
            return sourceDomainInfo;
        }
        /// <summary>
        /// Saves the bounds of the last collection window as SDate and EDate; GetStartDate later
        /// reads EDate back as the next window's start.
        /// </summary>
        public static void SetStartAndEndDate(string domainName, string startDate, string endDate, ErrorAndLog errorAndLog)
        {
            
            try
            {
                // Full-control access on HKLM needs elevated rights, otherwise the open throws and
                // only a log entry remains.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultExchDomainsList + "\\" + domainName, RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl))
                {
                    key.SetValue("SDate", startDate);
                    key.SetValue("EDate", endDate);
                    key.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "SetStartAndEndDate", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }
        /// <summary>
        /// The next window starts at the stored end date, but never later than the same time
        /// yesterday.
        /// </summary>
        public static String GetStartDate(string domainName, ErrorAndLog errorAndLog)
        {
            String strOutput = string.Empty;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultExchDomainsList + "\\" + domainName))
                {
                    if (key.GetValueNames().Contains("EDate"))
                    {
                        strOutput = key.GetValue("EDate").ToString();
                    }
                    // With no stored end date the window starts 24 hours back, in month/day/year
                    // 24-hour invariant format.
                    if (string.IsNullOrEmpty(strOutput))
                        strOutput = DateTime.Now.AddDays(-1).ToString("MM/dd/yyyy HH:mm:ss",CultureInfo.InvariantCulture);
                    else
                    {
                        DateTime dtDate;
                        // Tries the current culture first and then the invariant culture, so
                        // values written in either format can be read.
                        if (!DateTime.TryParse(strOutput, out dtDate))
                        {
                            DateTime.TryParse(strOutput, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtDate);
                        }
                        // Compares calendar dates only: a stored date from today or a future day
                        // gives under 24 hours and is replaced by this time yesterday, while one
                        // from three days ago (72 hours) is returned unchanged as the original
                        // string.
                        if (DateTime.Now.Date.Subtract(dtDate.Date).TotalHours < 24)
                        {
                            // If neither parse succeeds, dtDate is DateTime.MinValue, the
                            // difference is huge and the unparsed stored string is returned as is.
                            strOutput = DateTime.Now.AddDays(-1).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                        }
                    }

                    key.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetStartDate", DateTime.Now, ex.Message, ex.StackTrace);
            }
            return strOutput;
        }
        /// <summary>
        /// Always returns the current local time in the invariant month/day/year format; nothing is
        /// read from the registry.
        /// </summary>
        public static String GetEndDate(string domainName, ErrorAndLog errorAndLog)
        {
            String strOutput = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(strOutput))
                    strOutput = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetEndDate", DateTime.Now, ex.Message, ex.StackTrace);
            }
            return strOutput;
        }
        /// <summary>
        /// Stores the time of the last old-record cleanup for the plain stream; GetSourceDomainInfo
        /// reads it back into LastOldRecordsCleanupTime.
        /// </summary>
        public static void SetLastCleanUpTime(string domainName, string lastCleanupRunDate, ErrorAndLog errorAndLog)
        {            
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultExchDomainsList + "\\" + domainName, RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl))
                {
                    key.SetValue("DelRecDate", lastCleanupRunDate);
                    key.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "SetLastCleanUpTime", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }
        /// <summary>
        /// Writes to the MailboxesToAudit subkey rather than the domain key, so the count is stored
        /// only if that subkey already exists.
        /// </summary>
        public static void SetMailboxCount(string domainName, string mailboxCount, ErrorAndLog errorAndLog)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultExchDomainsList + "\\" + domainName+ "\\MailboxesToAudit", RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl))
                {
                    key.SetValue("strMBSPCount", mailboxCount);
                    key.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "SetMailboxCount", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }
        /// <summary>
        /// Returns the stored mailbox update time as a string, or an empty string if the value is
        /// absent.
        /// </summary>
        public static string GetMbUpdateTime(string domainName, ErrorAndLog errorAndLog)
        {
            String strMBUpdateTime = string.Empty;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultExchDomainsList + "\\" + domainName))
                {
                    if (key.GetValueNames().Contains("MbUpdateTime"))
                    {
                        strMBUpdateTime = key.GetValue("MbUpdateTime").ToString();
                    }
                    key.Close();
                }

            }
            catch (Exception ex)
            {
                // On an error, such as a missing domain key, the current time in the current
                // culture's format is returned instead of an empty string.
                strMBUpdateTime = DateTime.Now.ToString();
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetMbUpdateTime", DateTime.Now, ex.Message, ex.StackTrace);
            }
            return strMBUpdateTime;
        }
        /// <summary>
        /// Stores the mailbox update time as given, without formatting, so it must be readable by
        /// whatever parses GetMbUpdateTime's result.
        /// </summary>
        public static void SetMbUpdateTime(string domainName, String mbUpdateTime, ErrorAndLog errorAndLog)
        {
           
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultExchDomainsList + "\\" + domainName, RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl))
                {
                    key.SetValue("MbUpdateTime", mbUpdateTime);
                    key.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "SetMbUpdateTime", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Start date for the MBA stream, with the same yesterday cap and parse fallbacks as
        /// GetStartDate but using MbaEDate.
        /// </summary>
        public static String GetStartDateMBA(string domainName, ErrorAndLog errorAndLog)
        {
            String strOutput = string.Empty;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultExchDomainsList + "\\" + domainName))
                {
                    if (key.GetValueNames().Contains("MbaEDate"))
                    {
                        strOutput = key.GetValue("MbaEDate").ToString();
                    }
                    if (string.IsNullOrEmpty(strOutput))
                        strOutput = DateTime.Now.AddDays(-1).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    else
                    {
                        DateTime dtDate;
                        if (!DateTime.TryParse(strOutput, out dtDate))
                        {
                            DateTime.TryParse(strOutput, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtDate);
                        }
                        // The same calendar-day rule as GetStartDate: a value from today becomes
                        // this time yesterday.
                        if (DateTime.Now.Date.Subtract(dtDate.Date).TotalHours < 24)
                        {
                            strOutput = DateTime.Now.AddDays(-1).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                        }
                    }

                    key.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetStartDateMBA", DateTime.Now, ex.Message, ex.StackTrace);
            }
            return strOutput;
        }
        /// <summary>
        /// Like GetEndDate, this always returns the current local time and ignores its arguments
        /// apart from the logger.
        /// </summary>
        public static String GetEndDateMBA(string domainName, ErrorAndLog errorAndLog)
        {
            String strOutput = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(strOutput))
                    strOutput = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetEndDateMBA", DateTime.Now, ex.Message, ex.StackTrace);
            }
            return strOutput;
        }
        /// <summary>
        /// Saves the MBA window bounds; MbaEDate becomes the next MBA start through
        /// GetStartDateMBA.
        /// </summary>
        public static void SetStartAndEndDateMBA(string domainName, string startDate, string endDate, ErrorAndLog errorAndLog)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultExchDomainsList + "\\" + domainName, RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl))
                {
                    key.SetValue("MbaSDate", startDate);
                    key.SetValue("MbaEDate", endDate);
                    key.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "SetStartAndEndDateMBA", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }
        /// <summary>
        /// Reads the MBA stream's last-record marker, returning an empty string when it is absent
        /// or on error.
        /// </summary>
        public static String GetLastModifiedRecordTimeMBA(string domainName, ErrorAndLog errorAndLog)
        {
            String strLastModifyDateTime = string.Empty;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultExchDomainsList + "\\" + domainName))
                {
                    if (key.GetValueNames().Contains("LastModifiedRecordTimeMBA"))
                    {
                        strLastModifyDateTime = key.GetValue("LastModifiedRecordTimeMBA").ToString();
                    }
                    key.Close();
                }

            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetLastModifiedRecordTimeMBA", DateTime.Now, ex.Message, ex.StackTrace);
            }
            return strLastModifyDateTime;
        }
        /// <summary>
        /// Stores the MBA stream's marker on the domain key next to the plain marker.
        /// </summary>
        public static void SetLastModifiedRecordTimeMBA(string domainName, string lastModifiedRecordTime, ErrorAndLog errorAndLog)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultExchDomainsList + "\\" + domainName, RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl))
                {
                    key.SetValue("LastModifiedRecordTimeMBA", lastModifiedRecordTime);
                    key.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "SetLastModifiedRecordTimeMBA", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }
        /// <summary>
        /// Writes the MBA stream's cleanup time, which GetSourceDomainInfo also uses to seed a
        /// missing value on first run.
        /// </summary>
        public static void SetLastCleanUpTimeMBA(string domainName, string lastCleanupRunDate, ErrorAndLog errorAndLog)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultExchDomainsList + "\\" + domainName, RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl))
                {
                    key.SetValue("DelRecDateMBA", lastCleanupRunDate);
                    key.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "SetLastCleanUpTimeMBA", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }
    }

    /// <summary>
    /// Carries one domain's settings from GetSourceDomainInfo to its callers; Dispose and the
    /// finalizer clear the credential and list fields.
    /// </summary>
    public class SourceDomainInfo : IDisposable
    {
        /// <summary>
        /// The finalizer calls the same Dispose, so when the object is collected without an
        /// explicit Dispose it also forces another full collection.
        /// </summary>
        ~SourceDomainInfo()
        {
            Dispose();
        }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string m_strUrl { get; set; }
        public string Modern_DomainName { get; set; }
        public string ClientID { get; set; }
        public string SecretKey { get; set; }
        /// <summary>
        /// Builds a new SecureString on each get from the plain Password, so the caller owns each
        /// instance and must dispose it; a null or empty password gives an empty SecureString.
        /// </summary>
        public System.Security.SecureString SecurePassword
        {
            get
            {
                System.Security.SecureString PW = new System.Security.SecureString();
                if (!string.IsNullOrEmpty(Password))
                {
                    foreach (char c in Password)
                    {
                        PW.AppendChar(c);
                    }
                }
                return PW;
            }
        }
        /// <summary>
        /// False when the license check in GetSourceDomainInfo failed; the other settings are then
        /// not loaded.
        /// </summary>
        public bool LicenseExists { get; set; }
        public bool bIsTrial { get; set; }
        public string DomainName { get; set; }
        /// <summary>
        /// Stays at the enum's default value unless the MailboxesToAudit subkey holds all three
        /// required values.
        /// </summary>
        public MailboxesToAuditSelectionRule MailboxesToAuditSelectionRule { get; set; }
        public List<string> MailboxesToAudit { get; set; }
        public ObjectToAuditSelectionRule ObjectToAuditSelectionRule { get; set; }
        public List<string> ObjectsToAudit { get; set; }

        public string SqlConnectionString { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string BackupDumpFilePath { get; set; }

        /// <summary>
        /// Count read from strMBSPCount with invariant parsing; 0 when it is missing or unreadable.
        /// </summary>
        public long MBSelCount { get; set; }
        public long LicUserCount { get; set; }

        /// <summary>
        /// Read from DelRecDate; DateTime.MinValue when the stored text could not be parsed.
        /// </summary>
        public DateTime LastOldRecordsCleanupTime { get; set; }
        public DateTime LastOldRecordsCleanupTimeMBA { get; set; }
        /// <summary>
        /// Clears the list before dropping its reference, so any other holder of the same list also
        /// sees it emptied; it then forces a garbage collection.
        /// </summary>
        public void Dispose()
        {
            UserName = null;
            Password = null;
            DomainName = null;
            if (MailboxesToAudit != null)
            {
                MailboxesToAudit.Clear();
            }
            BackupDumpFilePath = null;
            MailboxesToAudit = null;
            SqlConnectionString = null;
            StartDate = null;
            EndDate = null;
            GC.Collect();
        }
    }
}
