/*
 * Pulls Exchange Online mailbox audit records for one tenant through a remote PowerShell session
 * and turns them into result rows; it also holds two helpers that reshape column text.
 * FillMailboxListUsingPowershell gets an app token, opens a WSMan runspace and pipes Get-Mailbox
 * into Search-MailboxAuditLog. It then trims the records against a last-processed time kept in the
 * registry, so a run does not repeat records the previous run already handled. The remaining
 * records are filtered by the mailbox selection rule from IsMailboxFilterMBA and mapped into
 * AuditO365Result and CMailBoxAuditLogList rows. Only after that mapping is the new last-processed
 * time written back. Once a token has been obtained, the outcome is reported through
 * ExchangeAuditCompleteMBA, with the records on success or an error string on failure.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Data;

using ExchMailAuditCS;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace ExchBGCS
{
    public partial class ExchangeAuditOffice365 : IDisposable
    {
        #region Column text operation methods

        /// <summary>
        /// Inserts a space at each word boundary of a packed identifier; null or empty input is
        /// returned unchanged.
        /// </summary>
        public string SplitCamelCase(string inputString)
        {
            if (string.IsNullOrEmpty(inputString))
            {
                return inputString;
            }
            // Three boundaries, spaces in the pattern being ignored. The first splits an acronym
            // from a following word ("XMLFile" gives "XML File"). The second splits before any
            // capital not preceded by a capital ("MoveToDeletedItems" gives "Move To Deleted
            // Items"). The third splits a letter from a following non-letter ("Item2" gives "Item
            // 2").
            Regex r = new Regex("(?<=[A-Z])(?=[A-Z][a-z]) | (?<=[^A-Z])(?=[A-Z]) | (?<=[A-Za-z])(?=[^A-Za-z])", RegexOptions.IgnorePatternWhitespace);
            // Input that already holds spaces gets extra ones: "Folder Bind" matches both the
            // letter/space and the space/capital boundary, giving three spaces. Replace makes one
            // pass over non-overlapping pairs, so those three end as two.
            return r.Replace(inputString, " ").Replace("  ", " ");
        }
        /// <summary>
        /// Reduces a mailbox folder path to its last folder name. "\Inbox\Projects\" gives
        /// "Projects" and "user/Inbox" gives "Inbox". Null or empty input comes back as it was.
        /// </summary>
        public string SplitObjectPath(string objectPath)
        {
            // If an exception is thrown, whatever value has been reached by then is returned, so
            // the result can be a partly trimmed path.
            string splitString = "";
            try
            {
                if (string.IsNullOrEmpty(objectPath))
                {
                    splitString = objectPath;
                }
                else
                {
                    if (!string.IsNullOrEmpty(objectPath) && objectPath[objectPath.Length - 1] == '\\')//Checking if last character is '\'.
                    {
                        // Dropping the trailing separator first keeps Split('\\').Last() from
                        // returning the empty segment after it. A path of only "\" ends as an
                        // empty string.
                        splitString = objectPath.Remove(objectPath.Length - 1);
                    }
                    else
                    {
                        splitString = objectPath;
                    }
                    // Only the segment after the final backslash is kept. Input without a
                    // backslash passes through whole.
                    splitString = splitString.Split('\\').Last();
                    splitString = splitString.Split('/').Last(); // This for when user is moved or email is sent to a different user self folder in case of admin
                    if (!string.IsNullOrEmpty(splitString) && splitString[0] == '\\') // If the source folder or destination folder path does not have name, in that case i am finding the name and it the name is present in the folder path.
                    {
                        splitString = splitString.Remove(0, 1);
                    }
                    if (!string.IsNullOrEmpty(splitString) && splitString.Contains("{")) // Removing any GUID string from the folder name.
                    {
                        // Cuts at the last '{', so "Archive{abc}" gives "Archive". A name that
                        // starts with '{' becomes empty.
                        splitString = splitString.Substring(0, splitString.LastIndexOf('{'));
                    }

                }
            }
            catch (Exception ex)
            {
                // The error is logged rather than rethrown, so callers always get a string back
                // (or null for null input).
                m_errorAndLog.WriteLog(LogType.Error, MethodBase.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, DateTime.Now, ex.Message, ex.StackTrace);
            }
            return splitString;
        }
        #endregion


        #region Methods fetching mailbox audit data Using Powershell 

        /// <summary>
        /// This method fetched mailbox audit data for O365
        /// </summary>
        private void FillMailboxListUsingPowershell(ref List<CMailBoxAuditLogList> objCMailBoxAuditLogListList)
        {
            // Raised exactly once through ExchangeAuditCompleteMBA on every path except the early
            // return after token acquisition. It carries the result list on success, or the error
            // text.
            ExchangeAuditFinishEventArgsMBA FinishArgsMBA = new ExchangeAuditFinishEventArgsMBA();

            // Filled only by the mapping loop and handed to FinishArgsMBA.AuditDataListMBA on
            // success. The caller's objCMailBoxAuditLogListList is appended to in parallel, so it
            // must be non-null.
            List<AuditO365Result> allDataList = new List<AuditO365Result>();

            // Holds the registry watermark read at the start of the run. Mapped records whose
            // formatted time equals it are flagged SkipRecord.
            string strLastAccessdTimeFilter = string.Empty;
            // The watermark to persist after mapping. It stays empty when no records survive the
            // time filter, and then the registry value is left as it was.
            string strNewLastAccessdTime = string.Empty;
            try
            {
                
                // Cleared by the inner catch, which has already reported the failure, so the
                // method then returns without reporting it a second time.
                bool flgOrgAlreadyAudited = true;
                List<PSObject> PSObjColl = new List<PSObject>();

                // The PowerShell user name is built from the client ID and the tenant domain. The
                // password that authenticates the session is the token below.
                string username = m_sourceDomainInfo.ClientID + "@" + m_sourceDomainInfo.DomainName;

                AuthenticationContext authenticationContext = new AuthenticationContext("https://login.windows.net/" + m_sourceDomainInfo.DomainName);
                ClientCredential clientCredential = new ClientCredential(m_sourceDomainInfo.ClientID, m_sourceDomainInfo.SecretKey);
                // Client-credential (app-only) flow against the tenant authority, for the Exchange
                // Online resource. The returned Task is read through Result further down.
                var authenticationResult = authenticationContext.AcquireTokenAsync("https://outlook.office365.com", clientCredential);
                // If this null check returns, ExchangeAuditCompleteMBA is not raised. A failed
                // token request instead surfaces when Result is read below, is caught by the outer
                // catch and is reported as a failure.
                if (authenticationResult == null)
                    return;
                // Reading Result blocks this thread until the token request completes.
                var token = authenticationResult.Result.AccessToken;
                // With BasicAuthToOAuthConversion the service takes the Basic password as an OAuth
                // header value, which is why the scheme prefix is part of the secret.
                token = "Bearer " + token;
                // PSCredential takes its password only as a SecureString, so the bearer string is
                // copied in one character at a time.
                System.Security.SecureString securePassword = new System.Security.SecureString();
                foreach (char c in token)
                {
                    securePassword.AppendChar(c);
                }

                PSCredential psCredential = new PSCredential(username, securePassword);
                // The query flag appended to the endpoint is what makes the Basic credential below
                // be read as an OAuth token.
                WSManConnectionInfo wsManConnectionInfo = new WSManConnectionInfo(new Uri(Common.DefaultO365EndPointUri + "&BasicAuthToOAuthConversion=true"), Common.DefaultO365SchemaUri, psCredential);
                // Basic is required for the token-in-password form to be sent as is.
                wsManConnectionInfo.AuthenticationMechanism = System.Management.Automation.Runspaces.AuthenticationMechanism.Basic;
                // Exchange Online can redirect a session to another server; this allows up to 40
                // hops before Open fails.
                wsManConnectionInfo.MaximumConnectionRedirectionCount = 40;
                // Holds the status text written to both registry entries, first on success and
                // then replaced by the failure text in the catch.
                string connectionsuccess = "";
                using (Runspace runSpace = RunspaceFactory.CreateRunspace(wsManConnectionInfo))
                {
                    try
                    {
                        m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "In main try block in MailboxAccessAudit() Before opening runspace");
                        // Open connects and authenticates. A failure here jumps to the inner
                        // catch, which records "Connection failed" in the same registry entries.
                        runSpace.Open();
                        m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "In main try block in MailboxAccessAudit() After opening runspace");
                        // Timestamps use the invariant culture with a fixed pattern, so registry
                        // values read the same whatever the machine's locale.
                        connectionsuccess = "Connection successful on : " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                        m_errorAndLog.WriteLogToRegistryMBA("AG_COMM", m_sourceDomainInfo.DomainName, "AG_COMM", connectionsuccess);
                        m_errorAndLog.WriteLogToRegistryMBA("MAA_COMM", m_sourceDomainInfo.DomainName, "MBAAG_COMM", connectionsuccess);

                        using (Pipeline pipeline = runSpace.CreatePipeline())
                        {
                            m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "In main try block in MailboxAccessAudit() After creating pipeline");
                            // Get-Mailbox output is piped into Search-MailboxAuditLog, so the
                            // search covers every mailbox the first command returns.
                            Command command = new Command("Get-Mailbox");
                            Command tableCommand = new Command("Search-MailboxAuditLog");
                            // strArrLogonType and strArrOperations are class state, so they must
                            // be set before this method runs.
                            tableCommand.Parameters.Add("LogonTypes", strArrLogonType);
                            tableCommand.Parameters.Add("Operations", strArrOperations);
                            tableCommand.Parameters.Add("ShowDetails", true);
                            tableCommand.Parameters.Add("StartDate", m_sourceDomainInfo.StartDate);
                            tableCommand.Parameters.Add("EndDate", m_sourceDomainInfo.EndDate);
                            // At most 250000 records are returned for the whole StartDate..EndDate
                            // window in one call.
                            tableCommand.Parameters.Add("ResultSize", 250000);

                            pipeline.Commands.Add(command);
                            pipeline.Commands.Add(tableCommand);
                            m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "In main try block in MailboxAccessAudit() After creating pipeline querying for change logs with start date filter as: " + m_sourceDomainInfo.StartDate.ToString() + ". and End date as : " + m_sourceDomainInfo.EndDate.ToString());
                            // Invoke runs synchronously and returns the complete result set;
                            // nothing below is streamed.
                            Collection<PSObject> psMailboxWiseLogCollectiontemp = pipeline.Invoke();
                            pipeline.Dispose();
                            // Sorting ascending on the raw LastAccessed value makes Last() the
                            // newest record. Both the watermark and the trailing-duplicate loop
                            // depend on this order. A record without that member throws here, and
                            // the inner catch reports it as a connection failure.
                            PSObjColl = psMailboxWiseLogCollectiontemp.OrderBy(item => item.Members["LastAccessed"].Value).ToList();
                            // *********************************************************************//
                            // Filtering the list to avoid any record duplication from last processed time.
                            // *********************************************************************//

                            string previousRecordLstAccessedTime = RegistryUtility.GetLastModifiedRecordTimeMBA(m_sourceDomainInfo.DomainName, m_errorAndLog);
                            // Unchanged copy of the registry value. previousRecordLstAccessedTime
                            // is reused below for the new watermark, while this copy stays the
                            // comparison baseline.
                            string savedLastAccessedTime = previousRecordLstAccessedTime;

                            if (!string.IsNullOrEmpty(previousRecordLstAccessedTime))
                            {
                                DateTime dtLastRunDateTime;
                                // The filter is used later to mark mapped records that fall in the
                                // already-processed second.
                                strLastAccessdTimeFilter = previousRecordLstAccessedTime;
                                // If the stored text does not parse, dtLastRunDateTime stays
                                // DateTime.MinValue and the filter below keeps every record.
                                DateTime.TryParse(previousRecordLstAccessedTime, out dtLastRunDateTime);
                                // Keeps records at or after the stored second, inclusive. A
                                // LastAccessed value that is not a DateTime gives null through
                                // "as", the comparison is false, and that record is dropped.
                                PSObjColl = PSObjColl.Where(item => (item.Members["LastAccessed"].Value as DateTime?) >= dtLastRunDateTime).ToList();

                            }

                            if (PSObjColl.Count > 0)
                            {
                                m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "In main try block in MailboxAccessAudit() List of COllection Count > 0");
                                // The new watermark is the newest record's time, truncated to
                                // whole seconds by the format.
                                previousRecordLstAccessedTime = DateTime.Parse(PSObjColl.Last().Members["LastAccessed"].Value.ToString()).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);

                                // Check to avoid any duplication if exact LastAccessd time is not big enough to differentiate the record.
                                if (savedLastAccessedTime == previousRecordLstAccessedTime)
                                {
                                    // Example: stored 10:15:30, and the newest record also formats
                                    // to 10:15:30, so the watermark moves to 10:15:31. Without
                                    // this the next run would fetch the same second again and see
                                    // no progress.
                                    DateTime dtLastAccessTime = DateTime.Parse(PSObjColl.Last().Members["LastAccessed"].Value.ToString());
                                    dtLastAccessTime = dtLastAccessTime.AddSeconds(1);
                                    previousRecordLstAccessedTime = dtLastAccessTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                                }

                                // Not written to the registry here: it is saved only after the
                                // mapping loop, so a failure while mapping leaves the old
                                // watermark for the next run.
                                strNewLastAccessdTime = previousRecordLstAccessedTime;
                            }
                            else
                            {
                                m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "In main try block in MailboxAccessAudit() List of COllection Count less than or equal to 0");
                            }

                            // *********************************************************************//
                            // Resetting the list in case there are same records from last run, in that case we are removing that record.
                            // *********************************************************************//
                            while (PSObjColl.Count > 0)
                            {
                                // Newest-first, records that format to the stored second are
                                // dropped. With the filter above this either empties the list
                                // (every survivor lies in that one second) or removes nothing,
                                // because the newest record is outside it.
                                string lastAccessTime = DateTime.Parse(PSObjColl.Last().Members["LastAccessed"].Value.ToString()).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                                if (savedLastAccessedTime == lastAccessTime)
                                {
                                    // Removing the last element each time keeps the loop O(1) per
                                    // step and leaves the sort order intact.
                                    PSObjColl.Remove(PSObjColl.Last());
                                }
                                else
                                {
                                    break;
                                }
                            }
                            // The runspace is closed and disposed here, inside the pipeline scope.
                            // The finally block and the using statement check or repeat this on
                            // their own paths.
                            runSpace.Close();
                            runSpace.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Every exception in this block, including query or sorting errors after a
                        // successful Open, is reported with this "Connection failed" text.
                        connectionsuccess = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + " reason : " + ex.Message;
                        m_errorAndLog.WriteLog(LogType.Error, MethodBase.GetCurrentMethod().DeclaringType.Name, "MailboxAccessAudit", DateTime.Now, ex.Message, ex.StackTrace);
                        m_errorAndLog.WriteLogToRegistryMBA("AG_COMM", m_sourceDomainInfo.DomainName, "AG_COMM", connectionsuccess);
                        m_errorAndLog.WriteLogToRegistryMBA("MAA_COMM", m_sourceDomainInfo.DomainName, "MBAAG_COMM", connectionsuccess);
                        // Completion is raised from here. The flag below tells the code after
                        // finally to return instead of raising it again.
                        FinishArgsMBA.Success = false;
                        FinishArgsMBA.ErrorString = connectionsuccess;
                        ExchangeAuditCompleteMBA(m_sourceDomainInfo, FinishArgsMBA);
                        flgOrgAlreadyAudited = false;
                    }
                    finally
                    {
                        //Close runspace if exception occurred and runspace is still open
                        if (runSpace.RunspaceStateInfo.State == RunspaceState.Opened)
                        {
                            // The finally runs on both paths. After a success the runspace is
                            // already closed, so this only acts when an exception left it open.
                            runSpace.Close();
                        }
                    }
                    // Return happens after finally, so the runspace is closed first.
                    if (!flgOrgAlreadyAudited)
                    {
                        return;
                    }
                    if (runSpace != null)
                    {
                        runSpace.Dispose();
                    }
                }
                // Set by any branch that maps a record. It decides whether the "MBAChanges" run
                // time is written.
                bool isRecord = false;
                List<string> upnList = new List<string>();
                bool matchFound = false;
                // Returns whether the selection rule needs no per-mailbox check, and fills upnList
                // with UPNs for the rule-based branches. Only the three rule and flag pairs tested
                // below produce rows; any other pairing maps nothing.
                matchFound = IsMailboxFilterMBA(SourceDomainInfo.MailboxesToAuditSelectionRule, SourceDomainInfo.MailboxesToAudit, SourceDomainInfo.ClientID, SourceDomainInfo.SecretKey, SourceDomainInfo.Modern_DomainName, ref upnList);

                if (PSObjColl.Count > 0)
                {
                    foreach (var auditLogObject in PSObjColl)
                    {
                        // Rule All with a match maps every remaining record.
                        if (matchFound && SourceDomainInfo.MailboxesToAuditSelectionRule == MailboxesToAuditSelectionRule.All)
                        {
                            AuditO365Result aoResult = new AuditO365Result();
                            // MailboxResolvedOwnerName, LogonUserDisplayName, Operation,
                            // LastAccessed and LogonType are read without a null check. A null
                            // value throws, the outer catch reports the whole run as failed, and
                            // the watermark is not saved.
                            aoResult.ActionPerformedOn = ((auditLogObject.Properties["MailboxResolvedOwnerName"]).Value).ToString();
                            aoResult.ActionPerformedBy = ((auditLogObject.Properties["LogonUserDisplayName"]).Value).ToString();
                            aoResult.Operation = ((auditLogObject.Properties["Operation"]).Value).ToString();
                            // Normalised to the same pattern as the stored watermark so the string
                            // comparison for SkipRecord can match.
                            aoResult.When = DateTime.Parse(((auditLogObject.Properties["LastAccessed"]).Value).ToString()).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                            aoResult.LogonType = ((auditLogObject.Properties["LogonType"]).Value).ToString();
                            // These two values are provisional: both are overwritten by the
                            // null-checked blocks below.
                            aoResult.From = ((auditLogObject.Properties["ClientIPAddress"]).Value)?.ToString();
                            aoResult.ToolUsed = ((auditLogObject.Properties["ClientInfoString"]).Value)?.ToString();
                            aoResult.DomainName = m_sourceDomainInfo.DomainName;

                            // Missing fields are stored as the literal text "null", not as a null
                            // reference, in this branch and in the ones below.
                            string user_UPN = "null";
                            if (((auditLogObject.Properties["MailboxOwnerUPN"]).Value) != null)
                            {
                                user_UPN = ((auditLogObject.Properties["MailboxOwnerUPN"]).Value).ToString();

                            }
                            if (((auditLogObject.Properties["SourceItemSubjectsList"]).Value) == null)
                            {
                                aoResult.SourceItemSubject = "null";
                            }
                            else
                            {
                                aoResult.SourceItemSubject = ((auditLogObject.Properties["SourceItemSubjectsList"]).Value).ToString();
                            }
                            if (((auditLogObject.Properties["ItemSubject"]).Value) == null)
                            {
                                aoResult.ItemSubject = "null";
                            }
                            else
                            {
                                aoResult.ItemSubject = ((auditLogObject.Properties["ItemSubject"]).Value).ToString();
                            }
                            if (((auditLogObject.Properties["FolderPathName"]).Value) == null)
                            {
                                aoResult.FolderPath = "null";
                            }
                            else
                            {
                                aoResult.FolderPath = ((auditLogObject.Properties["FolderPathName"]).Value).ToString();
                            }
                            if (((auditLogObject.Properties["DestFolderPathName"]).Value) == null)
                            {
                                aoResult.DestFolderPath = "null";
                            }
                            else
                            {
                                aoResult.DestFolderPath = ((auditLogObject.Properties["DestFolderPathName"]).Value).ToString();
                            }
                            // Replaces the earlier ?. assignment, turning a null address into the
                            // text "null".
                            if (((auditLogObject.Properties["ClientIPAddress"]).Value) == null)
                            {
                                aoResult.From = "null";
                            }
                            else
                            {
                                aoResult.From = ((auditLogObject.Properties["ClientIPAddress"]).Value).ToString();
                            }
                            if (((auditLogObject.Properties["ClientInfoString"]).Value) == null)
                            {
                                aoResult.ToolUsed = "null";
                            }
                            else
                            {
                                aoResult.ToolUsed = ((auditLogObject.Properties["ClientInfoString"]).Value).ToString().Trim();
                                // After trimming, for an "Client=MSExchangeRPC" client string the
                                // process name is used as the tool, and a missing process name
                                // becomes "null".
                                if (aoResult.ToolUsed == "Client=MSExchangeRPC")
                                {
                                    if (((auditLogObject.Properties["ClientProcessName"]).Value) == null)
                                    {
                                        aoResult.ToolUsed = "null";
                                    }
                                    else
                                    {
                                        aoResult.ToolUsed = ((auditLogObject.Properties["ClientProcessName"]).Value).ToString();
                                    }
                                }
                            }
                            // One summary line per record; CRLF ends it, so consecutive summaries
                            // can be joined.
                            string auditResultsMBA = "Action Performed on : " + aoResult.ActionPerformedOn + "      Action Performed by : " + aoResult.ActionPerformedBy + "      Operation : "
                                                        + aoResult.Operation + "      Time of action : " + aoResult.When + "\r\n";
                            // The What column is derived from the operation, folder, subject,
                            // client and summary values gathered above.
                            string mailboxDetails = ReplaceWhatColumn(aoResult.Operation, aoResult.FolderPath, aoResult.ItemSubject, aoResult.LogonType, aoResult.DomainName, auditResultsMBA, aoResult.DestFolderPath, aoResult.SourceItemSubject, aoResult.From, aoResult.ToolUsed);

                            aoResult.What = mailboxDetails;

                            // Records in the already-processed second that reach this point are
                            // kept but flagged, rather than removed.
                            if (strLastAccessdTimeFilter == aoResult.When)
                            {
                                aoResult.SkipRecord = true;
                            }
                            // Flagged records are still added to allDataList.
                            allDataList.Add(aoResult);
                            isRecord = true;

                            // The same record is copied into the caller's list; this copy carries
                            // no SkipRecord flag.
                            CMailBoxAuditLogList mailBoxAuditLogList = new CMailBoxAuditLogList();
                            mailBoxAuditLogList.m_strLastAccessed = aoResult.When;
                            mailBoxAuditLogList.m_strMailboxResolvedOwnerName = aoResult.ActionPerformedOn;
                            mailBoxAuditLogList.m_strLogonUserDisplayName = aoResult.ActionPerformedBy;
                            mailBoxAuditLogList.m_strOperation = aoResult.Operation;
                            mailBoxAuditLogList.m_strLogonType = aoResult.LogonType;
                            mailBoxAuditLogList.m_strClientIPAddress = aoResult.From;
                            mailBoxAuditLogList.m_strClientInfoString = aoResult.ToolUsed;
                            mailBoxAuditLogList.m_strSourceItemSubjectsList = aoResult.SourceItemSubject;
                            mailBoxAuditLogList.m_strItemSubject = aoResult.ItemSubject;
                            mailBoxAuditLogList.m_strFolderPathName = aoResult.FolderPath;
                            mailBoxAuditLogList.m_strDestFolderPathName = aoResult.DestFolderPath;
                            // Both the client-info and client-process fields take the resolved
                            // tool value, so after the RPC substitution they are identical.
                            mailBoxAuditLogList.m_strClientProcessName = aoResult.ToolUsed;
                            mailBoxAuditLogList.m_strSendAsUserSmtp = "";
                            mailBoxAuditLogList.m_strSendOnBehalfOfUserSmtp = "";
                            mailBoxAuditLogList.m_strDestMailboxOwnerUPN = "";
                            // In this branch a missing UPN is stored as the text "null".
                            mailBoxAuditLogList.m_strMailboxOwnerUPN = user_UPN;
                            objCMailBoxAuditLogListList.Add(mailBoxAuditLogList);
                        }
                        // SelectedOnly keeps only records whose owner UPN appears in upnList.
                        if (!matchFound && SourceDomainInfo.MailboxesToAuditSelectionRule == MailboxesToAuditSelectionRule.SelectedOnly)
                        {
                            // May be null. List.Contains(null) is true only if upnList itself
                            // holds a null.
                            string MailboxOwnerUPN = ((auditLogObject.Properties["MailboxOwnerUPN"]).Value)?.ToString();
                            if (upnList.Contains(MailboxOwnerUPN))
                            {
                                AuditO365Result aoResult = new AuditO365Result();
                                aoResult.ActionPerformedOn = ((auditLogObject.Properties["MailboxResolvedOwnerName"]).Value).ToString();
                                aoResult.ActionPerformedBy = ((auditLogObject.Properties["LogonUserDisplayName"]).Value).ToString();
                                aoResult.Operation = ((auditLogObject.Properties["Operation"]).Value).ToString();
                                aoResult.When = DateTime.Parse(((auditLogObject.Properties["LastAccessed"]).Value).ToString()).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                                aoResult.LogonType = ((auditLogObject.Properties["LogonType"]).Value).ToString();
                                aoResult.From = ((auditLogObject.Properties["ClientIPAddress"]).Value)?.ToString();
                                aoResult.ToolUsed = ((auditLogObject.Properties["ClientInfoString"]).Value)?.ToString();
                                aoResult.DomainName = m_sourceDomainInfo.DomainName;

                                if (((auditLogObject.Properties["SourceItemSubjectsList"]).Value) == null)
                                {
                                    aoResult.SourceItemSubject = "null";
                                }
                                else
                                {
                                    aoResult.SourceItemSubject = ((auditLogObject.Properties["SourceItemSubjectsList"]).Value).ToString();
                                }
                                if (((auditLogObject.Properties["ItemSubject"]).Value) == null)
                                {
                                    aoResult.ItemSubject = "null";
                                }
                                else
                                {
                                    aoResult.ItemSubject = ((auditLogObject.Properties["ItemSubject"]).Value).ToString();
                                }
                                if (((auditLogObject.Properties["FolderPathName"]).Value) == null)
                                {
                                    aoResult.FolderPath = "null";
                                }
                                else
                                {
                                    aoResult.FolderPath = ((auditLogObject.Properties["FolderPathName"]).Value).ToString();
                                }
                                if (((auditLogObject.Properties["DestFolderPathName"]).Value) == null)
                                {
                                    aoResult.DestFolderPath = "null";
                                }
                                else
                                {
                                    aoResult.DestFolderPath = ((auditLogObject.Properties["DestFolderPathName"]).Value).ToString();
                                }
                                if (((auditLogObject.Properties["ClientIPAddress"]).Value) == null)
                                {
                                    aoResult.From = "null";
                                }
                                else
                                {
                                    aoResult.From = ((auditLogObject.Properties["ClientIPAddress"]).Value).ToString();
                                }
                                if (((auditLogObject.Properties["ClientInfoString"]).Value) == null)
                                {
                                    aoResult.ToolUsed = "null";
                                }
                                else
                                {
                                    aoResult.ToolUsed = ((auditLogObject.Properties["ClientInfoString"]).Value).ToString().Trim();
                                    if (aoResult.ToolUsed == "Client=MSExchangeRPC")
                                    {
                                        if (((auditLogObject.Properties["ClientProcessName"]).Value) == null)
                                        {
                                            aoResult.ToolUsed = "null";
                                        }
                                        else
                                        {
                                            aoResult.ToolUsed = ((auditLogObject.Properties["ClientProcessName"]).Value).ToString();
                                        }
                                    }


                                }
                                string auditResultsMBA = "Action Performed on : " + aoResult.ActionPerformedOn + "      Action Performed by : " + aoResult.ActionPerformedBy + "      Operation : "
                                                            + aoResult.Operation + "      Time of action : " + aoResult.When + "\r\n";
                                string mailboxDetails = ReplaceWhatColumn(aoResult.Operation, aoResult.FolderPath, aoResult.ItemSubject, aoResult.LogonType, aoResult.DomainName, auditResultsMBA, aoResult.DestFolderPath, aoResult.SourceItemSubject, aoResult.From, aoResult.ToolUsed);

                                aoResult.What = mailboxDetails;

                                if (strLastAccessdTimeFilter == aoResult.When)
                                {
                                    aoResult.SkipRecord = true;
                                }
                                allDataList.Add(aoResult);
                                isRecord = true;

                                CMailBoxAuditLogList mailBoxAuditLogList = new CMailBoxAuditLogList();
                                mailBoxAuditLogList.m_strLastAccessed = aoResult.When;
                                mailBoxAuditLogList.m_strMailboxResolvedOwnerName = aoResult.ActionPerformedOn;
                                mailBoxAuditLogList.m_strLogonUserDisplayName = aoResult.ActionPerformedBy;
                                mailBoxAuditLogList.m_strOperation = aoResult.Operation;
                                mailBoxAuditLogList.m_strLogonType = aoResult.LogonType;
                                mailBoxAuditLogList.m_strClientIPAddress = aoResult.From;
                                mailBoxAuditLogList.m_strClientInfoString = aoResult.ToolUsed;
                                mailBoxAuditLogList.m_strSourceItemSubjectsList = aoResult.SourceItemSubject;
                                mailBoxAuditLogList.m_strItemSubject = aoResult.ItemSubject;
                                mailBoxAuditLogList.m_strFolderPathName = aoResult.FolderPath;
                                mailBoxAuditLogList.m_strDestFolderPathName = aoResult.DestFolderPath;
                                mailBoxAuditLogList.m_strClientProcessName = aoResult.ToolUsed;
                                mailBoxAuditLogList.m_strSendAsUserSmtp = "";
                                mailBoxAuditLogList.m_strSendOnBehalfOfUserSmtp = "";
                                mailBoxAuditLogList.m_strDestMailboxOwnerUPN = "";
                                // Unlike the All branch, a missing owner UPN stays a null
                                // reference here.
                                mailBoxAuditLogList.m_strMailboxOwnerUPN = MailboxOwnerUPN;
                                objCMailBoxAuditLogListList.Add(mailBoxAuditLogList);
                            }
                        }
                        // AllButExcludingSelected is the inverse: it keeps every record whose
                        // owner UPN is not in upnList, including records with a null UPN unless
                        // the list holds null.
                        if (!matchFound && SourceDomainInfo.MailboxesToAuditSelectionRule == MailboxesToAuditSelectionRule.AllButExcludingSelected)
                        {
                            string MailboxOwnerUPN = ((auditLogObject.Properties["MailboxOwnerUPN"]).Value)?.ToString();
                            if (!upnList.Contains(MailboxOwnerUPN))
                            {
                                AuditO365Result aoResult = new AuditO365Result();
                                aoResult.ActionPerformedOn = ((auditLogObject.Properties["MailboxResolvedOwnerName"]).Value).ToString();
                                aoResult.ActionPerformedBy = ((auditLogObject.Properties["LogonUserDisplayName"]).Value).ToString();
                                aoResult.Operation = ((auditLogObject.Properties["Operation"]).Value).ToString();
                                aoResult.When = DateTime.Parse(((auditLogObject.Properties["LastAccessed"]).Value).ToString()).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                                aoResult.LogonType = ((auditLogObject.Properties["LogonType"]).Value).ToString();
                                aoResult.From = ((auditLogObject.Properties["ClientIPAddress"]).Value)?.ToString();
                                aoResult.ToolUsed = ((auditLogObject.Properties["ClientInfoString"]).Value)?.ToString();
                                aoResult.DomainName = m_sourceDomainInfo.DomainName;

                                if (((auditLogObject.Properties["SourceItemSubjectsList"]).Value) == null)
                                {
                                    aoResult.SourceItemSubject = "null";
                                }
                                else
                                {
                                    aoResult.SourceItemSubject = ((auditLogObject.Properties["SourceItemSubjectsList"]).Value).ToString();
                                }
                                if (((auditLogObject.Properties["ItemSubject"]).Value) == null)
                                {
                                    aoResult.ItemSubject = "null";
                                }
                                else
                                {
                                    aoResult.ItemSubject = ((auditLogObject.Properties["ItemSubject"]).Value).ToString();
                                }
                                if (((auditLogObject.Properties["FolderPathName"]).Value) == null)
                                {
                                    aoResult.FolderPath = "null";
                                }
                                else
                                {
                                    aoResult.FolderPath = ((auditLogObject.Properties["FolderPathName"]).Value).ToString();
                                }
                                if (((auditLogObject.Properties["DestFolderPathName"]).Value) == null)
                                {
                                    aoResult.DestFolderPath = "null";
                                }
                                else
                                {
                                    aoResult.DestFolderPath = ((auditLogObject.Properties["DestFolderPathName"]).Value).ToString();
                                }
                                if (((auditLogObject.Properties["ClientIPAddress"]).Value) == null)
                                {
                                    aoResult.From = "null";
                                }
                                else
                                {
                                    aoResult.From = ((auditLogObject.Properties["ClientIPAddress"]).Value).ToString();
                                }
                                if (((auditLogObject.Properties["ClientInfoString"]).Value) == null)
                                {
                                    aoResult.ToolUsed = "null";
                                }
                                else
                                {
                                    aoResult.ToolUsed = ((auditLogObject.Properties["ClientInfoString"]).Value).ToString().Trim();
                                    if (aoResult.ToolUsed == "Client=MSExchangeRPC")
                                    {
                                        if (((auditLogObject.Properties["ClientProcessName"]).Value) == null)
                                        {
                                            aoResult.ToolUsed = "null";
                                        }
                                        else
                                        {
                                            aoResult.ToolUsed = ((auditLogObject.Properties["ClientProcessName"]).Value).ToString();
                                        }
                                    }


                                }
                                string auditResultsMBA = "Action Performed on : " + aoResult.ActionPerformedOn + "      Action Performed by : " + aoResult.ActionPerformedBy + "      Operation : "
                                                            + aoResult.Operation + "      Time of action : " + aoResult.When + "\r\n";
                                string mailboxDetails = ReplaceWhatColumn(aoResult.Operation, aoResult.FolderPath, aoResult.ItemSubject, aoResult.LogonType, aoResult.DomainName, auditResultsMBA, aoResult.DestFolderPath, aoResult.SourceItemSubject, aoResult.From, aoResult.ToolUsed);

                                aoResult.What = mailboxDetails;

                                if (strLastAccessdTimeFilter == aoResult.When)
                                {
                                    aoResult.SkipRecord = true;
                                }
                                allDataList.Add(aoResult);
                                isRecord = true;

                                CMailBoxAuditLogList mailBoxAuditLogList = new CMailBoxAuditLogList();
                                mailBoxAuditLogList.m_strLastAccessed = aoResult.When;
                                mailBoxAuditLogList.m_strMailboxResolvedOwnerName = aoResult.ActionPerformedOn;
                                mailBoxAuditLogList.m_strLogonUserDisplayName = aoResult.ActionPerformedBy;
                                mailBoxAuditLogList.m_strOperation = aoResult.Operation;
                                mailBoxAuditLogList.m_strLogonType = aoResult.LogonType;
                                mailBoxAuditLogList.m_strClientIPAddress = aoResult.From;
                                mailBoxAuditLogList.m_strClientInfoString = aoResult.ToolUsed;
                                mailBoxAuditLogList.m_strSourceItemSubjectsList = aoResult.SourceItemSubject;
                                mailBoxAuditLogList.m_strItemSubject = aoResult.ItemSubject;
                                mailBoxAuditLogList.m_strFolderPathName = aoResult.FolderPath;
                                mailBoxAuditLogList.m_strDestFolderPathName = aoResult.DestFolderPath;
                                mailBoxAuditLogList.m_strClientProcessName = aoResult.ToolUsed;
                                mailBoxAuditLogList.m_strSendAsUserSmtp = "";
                                mailBoxAuditLogList.m_strSendOnBehalfOfUserSmtp = "";
                                mailBoxAuditLogList.m_strDestMailboxOwnerUPN = "";
                                // As in the SelectedOnly branch, a null owner UPN is passed
                                // through unchanged.
                                mailBoxAuditLogList.m_strMailboxOwnerUPN = MailboxOwnerUPN;
                                objCMailBoxAuditLogListList.Add(mailBoxAuditLogList);
                            }
                        }

                    }//foreach

                }//if count > 0

                //<Dispose>
                upnList = null;
                // Dropping the large collections before the forced collection lets the PowerShell
                // result objects be reclaimed before the results are handed back.
                PSObjColl = null;
                psCredential = null;
                GC.Collect();
                //</Dispose>

                // The records are converted: only now the next run may start after them.
                if (!string.IsNullOrEmpty(strNewLastAccessdTime))
                {
                    // Writing the watermark only after every record was mapped means an exception
                    // during mapping leaves the old value, and the next run fetches the same
                    // window again.
                    RegistryUtility.SetLastModifiedRecordTimeMBA(m_sourceDomainInfo.DomainName, strNewLastAccessdTime, m_errorAndLog);
                }
                // The run time is recorded only when at least one record passed the selection
                // rule.
                if (isRecord)
                {
                    // Same invariant-culture pattern as the connection status entries.
                    string timeOfRunMBA_Time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                    m_errorAndLog.WriteLogToRegistryMBA("MBAChanges", m_sourceDomainInfo.DomainName, "MBAChanges", timeOfRunMBA_Time);
                }
            }
            catch (Exception ex)
            {
                // Reached from token acquisition, selection filtering, mapping or the registry
                // writes. Connection-phase errors were already handled by the inner catch.
                m_errorAndLog.WriteLog(LogType.Error, MethodBase.GetCurrentMethod().DeclaringType.Name, "MailboxAccessAudit", DateTime.Now, ex.Message, ex.StackTrace);
                if (ex.InnerException != null)
                {
                    // The domain name is appended to the inner message so log lines from several
                    // tenants can be told apart.
                    m_errorAndLog.WriteLog(LogType.Error, MethodBase.GetCurrentMethod().DeclaringType.Name, "MailboxAccessAudit", DateTime.Now, ex.InnerException.Message + m_sourceDomainInfo.DomainName, ex.InnerException.StackTrace.ToString());
                }
                // Failures raise completion without AuditDataListMBA; rows already appended to the
                // caller's list stay there.
                FinishArgsMBA.Success = false;
                FinishArgsMBA.ErrorString = ex.Message;
                ExchangeAuditCompleteMBA(m_sourceDomainInfo, FinishArgsMBA);
                return;
            }
            // Success is reported even when no records were mapped; the list is then empty.
            FinishArgsMBA.Success = true;
            FinishArgsMBA.AuditDataListMBA = allDataList;
            ExchangeAuditCompleteMBA(m_sourceDomainInfo, FinishArgsMBA);
        }
        #endregion
    }//Class
}//Namespace
