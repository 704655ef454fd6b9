/*
 * Turns one Exchange audit pull into a list of AuditO365Result records and reports it through
 * ExchangeAuditComplete. AuditExchangeOffice365 fetches admin and mailbox-access records with
 * CWebHook and then adds to the mailbox list. It keeps only admin records whose class and mailbox
 * pass the configured filters and maps their parameters. The three Find…AndSplit helpers then move
 * State, Send On Behalf Of and Owners changes into separate records. IsMailboxFilterMBA and
 * ReplaceWhatColumn are not called by the main method: the first matches selected addresses
 * against a fetched mailbox list, and the second builds readable text for one mailbox operation.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using Newtonsoft.Json;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using CommonLicenseMgrCs;
using ExchMailAuditCS;
using System.Net.Http;
using System.Linq;
using System.Data.SQLite;
using System.Globalization;

namespace ExchBGCS
{
    public partial class ExchangeAuditOffice365 : IDisposable
    {
        /// <summary>
        /// Runs one full audit pass for m_sourceDomainInfo. The result depends on both the fetch
        /// error string and exceptions: an empty error raises a success event carrying the
        /// collected list, a non-empty error raises a failure event carrying that string, and an
        /// exception raises a failure event carrying its message. Every exit raises exactly one
        /// completion event except the missing-credentials return.
        /// </summary>
        public void AuditExchangeOffice365()
        {
            // Built only at the end of the method or in the catch, so it always describes the
            // finished pass.
            ExchangeAuditFinishEventArgs audEvtArgs;
            // Accumulates the kept parent records and the split-off state, permission and owner
            // records, in processing order.
            List<AuditO365Result> objAuditResultList = new List<AuditO365Result>();
            // Holds the When of the previous accepted record, so adjacent records with the same
            // timestamp can be flagged.
            String lastWhen = string.Empty;
            // Stays empty unless RetrieveContent reports a problem; after the try block it alone
            // decides between the success and the failure event.
            string error = "";

            try
            {
                m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "In main try block in AuditExchangeOffice365()");
                // Checks only for null, not for empty strings. This return happens inside the try,
                // so the code after the catch does not run: no completion event is raised and
                // GC.Collect is not called.
                if (m_sourceDomainInfo.DomainName == null || m_sourceDomainInfo.ClientID == null || m_sourceDomainInfo.SecretKey ==null)
                {
                    m_errorAndLog.WriteLogToRegistry("AG_COMM", m_sourceDomainInfo.DomainName, "AG_COMM_FAILED", "Connection failed reason : domain name or client id or secret key value empty");
                    return;
                }
                // Both lists are filled through ref by RetrieveContent: admin records go to the
                // first and mailbox-access records to the second.
                List<CAdminAuditLogList> lstAdminAuditLog = new List<CAdminAuditLogList>();

                List<CMailBoxAuditLogList> lstMailboxAccessAuditLog = new List<CMailBoxAuditLogList>();

                CWebHook objCWebHook = new CWebHook();

                objCWebHook.m_errorAndLog = this.m_errorAndLog;

                // Returns an error description, or "" when the call reports no problem; the lists
                // are still processed either way.
                error = objCWebHook.RetrieveContent(m_sourceDomainInfo.DomainName, m_sourceDomainInfo.ClientID, m_sourceDomainInfo.SecretKey, "Audit.Exchange", ref lstAdminAuditLog, ref lstMailboxAccessAuditLog,m_sourceDomainInfo.m_strUrl);

                // Runs even when RetrieveContent returned an error, so the mailbox-access list may
                // be added to after a failed fetch.
                FillMailboxListUsingPowershell(ref lstMailboxAccessAuditLog);


                // Uses a fixed, culture-independent timestamp format so the registry values look
                // the same on every machine locale.
                String connLog = "Connection successful on : " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                if (error == "")
                {
                    m_errorAndLog.WriteLogToRegistry("AG_COMM", m_sourceDomainInfo.DomainName, "AG_COMM", connLog);
                }
                else
                {
                    connLog = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                    m_errorAndLog.WriteLogToRegistry("AG_COMM", m_sourceDomainInfo.DomainName, "AG_COMM", connLog + " reason : " + error);
                }

                // Set when any admin record passes both filters, even if that record is later
                // replaced by split records; it drives the "Changes" registry timestamp.
                bool changeFound = false;
                // Class of the previous accepted record, used to carry a Public Folder
                // classification onto the Mailbox record that follows it.
                string prevClass = "";

                foreach (CAdminAuditLogList objAdminAuditLog in lstAdminAuditLog)
                {
                    m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "Processing records in record list fetched");
                    // Records whose caller contains "****" are skipped entirely: they reach no
                    // filter, do not update lastWhen or prevClass, and do not set changeFound.
                    if (!objAdminAuditLog.m_strCaller.Contains("****"))
                    {
                        //Get Commandlet Name
                        String strCmdletName = objAdminAuditLog.m_strCmdletName;
                        // Defaults to a single space rather than empty, which is why the
                        // ObjectPath checks below also test for " ".
                        String strObjectPath = " ";
                        string strWhatColumn = "";

                        // Item1 is the object class, Item2 the operation and Item3 the object type
                        // used by the object filter; cmdlets with any of the three empty are
                        // dropped.
                        Tuple<string, string, string> classAndOperation = GetObjectClassAndOperationType(strCmdletName);
                        strWhatColumn = classAndOperation.Item3;

                        if (!String.IsNullOrEmpty(classAndOperation.Item1)
                            && !String.IsNullOrEmpty(classAndOperation.Item2)
                            && !String.IsNullOrEmpty(classAndOperation.Item3))
                        {
                            if (objAdminAuditLog.m_strObjectModified != null)
                            {
                                strObjectPath = objAdminAuditLog.m_strObjectModified;
                            }

                            bool mailboxFilter = true;

                            //mailbox filter
                            if (classAndOperation.Item1 == "Mailbox")
                            {
                                // Only Mailbox-class records are matched against the mailbox
                                // selection; every other class keeps mailboxFilter true and
                                // depends on the object filter alone.
                                mailboxFilter = IsMailboxFilter(strObjectPath, this.SourceDomainInfo.MailboxesToAuditSelectionRule, this.SourceDomainInfo.MailboxesToAudit);
                            }
                            //object filter
                            bool objectFilter = IsObjectFilter(
                                               strWhatColumn,
                                               this.SourceDomainInfo.ObjectToAuditSelectionRule,
                                               this.SourceDomainInfo.ObjectsToAudit);

                            if (mailboxFilter && objectFilter)
                            {
                                m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "Records found valid to proceed");

                                AuditO365Result objAuditResult = new AuditO365Result();
                                objAuditResult.Who = objAdminAuditLog.m_strCaller;
                                objAuditResult.When = objAdminAuditLog.m_strRunDate;
                                objAuditResult.Where = objAdminAuditLog.m_strOriginatingServer;
                                objAuditResult.CmdletName = strCmdletName;
                                objAuditResult.ObjectClass = classAndOperation.Item1;
                                objAuditResult.Operation = classAndOperation.Item2;
                                // The verb before the first hyphen, lower-cased: "Set-Mailbox"
                                // gives "set" and "New-Mailbox" gives "new". The value chooses
                                // whether Identity is read from the Name or the Identity
                                // parameter.
                                objAuditResult.ModifyType = objAuditResult.CmdletName.Split('-')[0].ToLower();
                                // The raw modified-object string is passed through
                                // SplitObjectPath; if the result is empty or blank, it is later
                                // replaced with the Identity.
                                objAuditResult.ObjectPath = SplitObjectPath(strObjectPath);

                                // Compares only with the previous accepted record. With When
                                // values T1, T1, T2, T1 in that order, only the second record is
                                // flagged, because the fourth follows T2.
                                if (lastWhen == objAuditResult.When)
                                {
                                    objAuditResult.SkipRecord = true;
                                }
                                // Updated for every accepted record, including flagged ones, so a
                                // run of three equal timestamps flags the second and the third.
                                lastWhen = objAuditResult.When;

                                objAuditResult.CommandletParameter = new Dictionary<string, string>();

                                foreach (KeyValuePair<string, string> objKVP in objAdminAuditLog.m_ListParameters)
                                {
                                    string strParamKey = objKVP.Key;
                                    string strParamValue = objKVP.Value;

                                    // Maps a raw cmdlet parameter name and value to the displayed
                                    // attribute name and value; index 0 is the key and index 1 is
                                    // the value.
                                    string[] attributeAndValue = GetAttributeAndValueType(strParamKey, strParamValue);

                                    strParamKey = attributeAndValue[0];
                                    strParamValue = attributeAndValue[1];

                                    // Dictionary.Add throws if two raw parameters map to the same
                                    // key. The outer catch handles that, so the whole pass ends as
                                    // a failure.
                                    objAuditResult.CommandletParameter.Add(strParamKey, strParamValue);

                                    Array.Clear(attributeAndValue, 0, attributeAndValue.Length);
                                    attributeAndValue = null;
                                }

                                // KeyValuePair is a struct, so Contains below needs both the key
                                // "Folder Permission" and the value "SendAs" to match exactly.
                                KeyValuePair<string, string> keypair = new KeyValuePair<string, string>("Folder Permission", "SendAs");

                                // Reclassifies a Mailbox record as Public Folder only when it
                                // directly follows an accepted Public Folder record and carries
                                // the Folder Permission / SendAs pair.
                                if (prevClass == "Public Folder" && classAndOperation.Item1 == "Mailbox" && objAuditResult.CommandletParameter.Contains(keypair))
                                {
                                    objAuditResult.ObjectClass = "Public Folder";
                                }

                                // Taken after the reclassification, so a reclassified record can
                                // in turn pass Public Folder to the next one.
                                prevClass = objAuditResult.ObjectClass;

                                if (objAuditResult.ModifyType == "new")
                                {

                                    try
                                    {
                                        // First throws InvalidOperationException when no "Name"
                                        // parameter exists. The catch below then leaves Identity
                                        // empty and ObjectPath unchanged.
                                        KeyValuePair<string, string> kvp = objAuditResult.CommandletParameter.Where(item => item.Key == "Name").First();
                                        objAuditResult.Identity = kvp.Value;

                                        // IsNullOrEmpty already covers "", so in practice the
                                        // extra checks add only the single-space default.
                                        if (string.IsNullOrEmpty(objAuditResult.ObjectPath) || objAuditResult.ObjectPath == " " || objAuditResult.ObjectPath == "")
                                        {
                                            objAuditResult.ObjectPath = objAuditResult.Identity;

                                        }
                                    }
                                    catch
                                    {
                                        objAuditResult.Identity = string.Empty;
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        // For every verb other than "new", the affected object is
                                        // taken from the "Identity" parameter, with the same
                                        // empty-Identity fallback on failure.
                                        KeyValuePair<string, string> kvp = objAuditResult.CommandletParameter.Where(item => item.Key == "Identity").First();
                                        objAuditResult.Identity = kvp.Value;
                                     

                                        if (string.IsNullOrEmpty(objAuditResult.ObjectPath) || objAuditResult.ObjectPath == " " || objAuditResult.ObjectPath == "")
                                        {
                                            objAuditResult.ObjectPath = objAuditResult.Identity;

                                        }
                                    }
                                    catch
                                    {
                                        objAuditResult.Identity = string.Empty;
                                    }
                                }

                                //State modified in commandlet parameters
                                bool stateChanged = FindStateCmdLetAndSplit(ref objAuditResultList, ref objAuditResult);

                                //Permissions modified in commandlet parameters
                                bool permChanged = FindPermissionCmdLetAndSplit(ref objAuditResultList, ref objAuditResult);

                                //Owner modified in commandlet parameters
                                bool ownerChanged = FindOwnerCmdLetAndSplit(ref objAuditResultList, ref objAuditResult);

                                //If none of them changed then add the record to audit list
                                if (!stateChanged && !permChanged && !ownerChanged)
                                {
                                    m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "Adding record tp Audit Result List.");
                                    objAuditResultList.Add(objAuditResult);
                                }

                                changeFound = true;
                            }

                        }
                    }
                }

                // Processes the mailbox-access records after all admin records, within the same
                // try, so an exception there also fails the whole pass.
                MailboxAccessAudit(lstMailboxAccessAuditLog);

                // The registry "Changes" value holds only the time of the last pass that accepted
                // at least one admin record.
                if (changeFound)
                {
                    m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "Insert Record variable set to True.");
                    string changeLog = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                    m_errorAndLog.WriteLogToRegistry("Changes", m_sourceDomainInfo.DomainName, "Changes", changeLog);
                }
            }
            catch (Exception ex)
            {
                // Logs the full exception text to the domain error log, then the message and stack
                // trace to the structured log.
                m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "Exception Encountered: " + ex.ToString());
                m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "AuditExchangeOffice365", DateTime.Now, ex.Message, ex.StackTrace);
                if (ex.InnerException != null)
                {
                    // The domain name is appended to the inner message so the structured log entry
                    // can be tied to its tenant.
                    m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "AuditExchangeOffice365", DateTime.Now, ex.InnerException.Message + m_sourceDomainInfo.DomainName, Convert.ToString(ex.InnerException.StackTrace));
                }

                //Workflow Failed
                audEvtArgs = new ExchangeAuditFinishEventArgs();
                audEvtArgs.Success = false;
                audEvtArgs.ErrorString = ex.Message;
                // On an exception the event carries no AuditDataList, so records already collected
                // in this pass are not delivered.
                ExchangeAuditComplete(m_sourceDomainInfo, audEvtArgs);
                GC.Collect();
                // Returning here skips the error-string branch, so the failure event is raised
                // only once.
                return;
            }

            // Decided by the fetch error alone: with a non-empty error, records processed from
            // partial lists are discarded and only the error is reported.
            if (error == "")
            {
                audEvtArgs = new ExchangeAuditFinishEventArgs();
                audEvtArgs.Success = true;
                m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "Setting the process success varaible to true and Audit Result List Size is: " + objAuditResultList.Count.ToString());
                audEvtArgs.AuditDataList = objAuditResultList;
                ExchangeAuditComplete(m_sourceDomainInfo, audEvtArgs);
            }
            else
            {
                //Workflow Failed
                m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "Exception Encountered: " + error);
                // The error is written twice, the second time with the domain name appended,
                // matching the format used for inner exceptions in the catch.
                m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "AuditExchangeOffice365", DateTime.Now, error, error);
                m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "AuditExchangeOffice365", DateTime.Now, error + m_sourceDomainInfo.DomainName, error);
                audEvtArgs = new ExchangeAuditFinishEventArgs();

                audEvtArgs.Success = false;
                audEvtArgs.ErrorString = error;
                ExchangeAuditComplete(m_sourceDomainInfo, audEvtArgs);
                
            }
            // Forces a collection after each normal pass; the catch path does the same before
            // returning.
            GC.Collect();
        }

        /// <summary>
        /// Moves a "State" parameter into its own record. The new record copies the parent's scalar
        /// fields, sets Operation to "Enabled" or "Disabled", and has a dictionary holding only
        /// State. Returns true only when the parent had exactly Identity and State, meaning it
        /// would be left with nothing but Identity.
        /// </summary>
        private bool FindStateCmdLetAndSplit(ref List<AuditO365Result> objAuditResultList, ref AuditO365Result objAuditResult)
        {
            bool stateChanged = false;
            try
            {
                if (objAuditResult.CommandletParameter.ContainsKey("State"))
                {
                    // Tested before State is removed, so Count == 2 means State plus Identity and
                    // nothing else.
                    if (objAuditResult.CommandletParameter.Count == 2 && objAuditResult.CommandletParameter.ContainsKey("Identity"))
                    {
                        stateChanged = true;
                    }
                    AuditO365Result objAuditResultState = new AuditO365Result();
                    objAuditResultState.CmdletName = objAuditResult.CmdletName;
                    objAuditResultState.Identity = objAuditResult.Identity;
                    objAuditResultState.ModifyType = objAuditResult.ModifyType;
                    objAuditResultState.ObjectClass = objAuditResult.ObjectClass;
                    objAuditResultState.ObjectPath = objAuditResult.ObjectPath;
                    objAuditResultState.Operation = objAuditResult.Operation;
                    objAuditResultState.When = objAuditResult.When;
                    // SkipRecord is copied, so a split record inherits the duplicate-timestamp
                    // flag of its parent.
                    objAuditResultState.SkipRecord = objAuditResult.SkipRecord;
                    // What is copied only when it has content; otherwise the new record keeps its
                    // default value.
                    if (!String.IsNullOrEmpty(objAuditResult.What))
                    {
                        objAuditResultState.What = objAuditResult.What;
                    }
                    objAuditResultState.Where = objAuditResult.Where;
                    objAuditResultState.Who = objAuditResult.Who;

                    KeyValuePair<string, string> keypair = objAuditResult.CommandletParameter.Where(item => item.Key == "State").First();

                    // Case-insensitive: "enabled" and "ENABLED" both give Enabled, and every other
                    // value, such as "Disabled" or an unrecognised word, gives Disabled.
                    if (keypair.Value.Equals("Enabled", StringComparison.OrdinalIgnoreCase))
                    {
                        objAuditResultState.Operation = "Enabled";
                    }
                    else
                    {
                        objAuditResultState.Operation = "Disabled";
                    }

                    // Removed from the parent so the parent no longer reports the state change
                    // that now has its own record.
                    objAuditResult.CommandletParameter.Remove("State");
                    objAuditResultState.CommandletParameter = new Dictionary<string, string>();
                    objAuditResultState.CommandletParameter.Add(keypair.Key, keypair.Value);
                    objAuditResultList.Add(objAuditResultState);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, and stateChanged is returned as it stood, so
                // the caller carries on with the next helper.
                m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "FindStateCmdLetAndSplit", DateTime.Now, ex.Message, ex.StackTrace);
            }


            return stateChanged;
        }

        /// <summary>
        /// Does the same split for "Send On Behalf Of", giving the new record the fixed Operation
        /// "Permissions Modified". Returns true only when the parent held exactly Identity and this
        /// key.
        /// </summary>
        private bool FindPermissionCmdLetAndSplit(ref List<AuditO365Result> objAuditResultList, ref AuditO365Result objAuditResult)
        {
            bool permChanged = false;
            try
            {
                if (objAuditResult.CommandletParameter.ContainsKey("Send On Behalf Of"))
                {
                    // Sees the dictionary after State has been removed by the state helper,
                    // because the caller runs this helper second.
                    if (objAuditResult.CommandletParameter.Count == 2 && objAuditResult.CommandletParameter.ContainsKey("Identity"))
                    {
                        permChanged = true;
                    }
                    AuditO365Result objAuditResultPermissons = new AuditO365Result();
                    objAuditResultPermissons.CmdletName = objAuditResult.CmdletName;
                    objAuditResultPermissons.Identity = objAuditResult.Identity;
                    objAuditResultPermissons.ModifyType = objAuditResult.ModifyType;
                    objAuditResultPermissons.ObjectClass = objAuditResult.ObjectClass;
                    objAuditResultPermissons.ObjectPath = objAuditResult.ObjectPath;
                    objAuditResultPermissons.Operation = objAuditResult.Operation;
                    objAuditResultPermissons.When = objAuditResult.When;
                    objAuditResultPermissons.SkipRecord = objAuditResult.SkipRecord;
                    if (!String.IsNullOrEmpty(objAuditResult.What))
                    {
                        objAuditResultPermissons.What = objAuditResult.What;
                    }
                    objAuditResultPermissons.Where = objAuditResult.Where;
                    objAuditResultPermissons.Who = objAuditResult.Who;

                    KeyValuePair<string, string> keypair = objAuditResult.CommandletParameter.Where(item => item.Key == "Send On Behalf Of").First();
                    // Overwrites the Operation copied from the parent; the parameter value itself
                    // is kept unchanged in the new record's dictionary.
                    objAuditResultPermissons.Operation = "Permissions Modified";

                    objAuditResult.CommandletParameter.Remove("Send On Behalf Of");
                    objAuditResultPermissons.CommandletParameter = new Dictionary<string, string>();
                    objAuditResultPermissons.CommandletParameter.Add(keypair.Key, keypair.Value);
                    objAuditResultList.Add(objAuditResultPermissons);
                }
            }
            catch (Exception ex)
            {
                // Swallows the exception after logging it, so one bad record does not stop the
                // owner helper or the rest of the pass.
                m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "FindPermissionCmdLetAndSplit", DateTime.Now, ex.Message, ex.StackTrace);
            }


            return permChanged;
        }

        /// <summary>
        /// Does the same split for "Owners", with Operation "Owner Modified". It runs last, so its
        /// Count == 2 test sees the parent after both State and Send On Behalf Of have been
        /// removed.
        /// </summary>
        private bool FindOwnerCmdLetAndSplit(ref List<AuditO365Result> objAuditResultList, ref AuditO365Result objAuditResult)
        {
            bool ownerChanged = false;
            try
            {
                if (objAuditResult.CommandletParameter.ContainsKey("Owners"))
                {
                    if (objAuditResult.CommandletParameter.Count == 2 && objAuditResult.CommandletParameter.ContainsKey("Identity"))
                    {
                        ownerChanged = true;
                    }
                    AuditO365Result objAuditResultOwner = new AuditO365Result();
                    objAuditResultOwner.CmdletName = objAuditResult.CmdletName;
                    objAuditResultOwner.Identity = objAuditResult.Identity;
                    objAuditResultOwner.ModifyType = objAuditResult.ModifyType;
                    objAuditResultOwner.ObjectClass = objAuditResult.ObjectClass;
                    objAuditResultOwner.ObjectPath = objAuditResult.ObjectPath;
                    objAuditResultOwner.Operation = objAuditResult.Operation;
                    objAuditResultOwner.When = objAuditResult.When;
                    objAuditResultOwner.SkipRecord = objAuditResult.SkipRecord;
                    if (!String.IsNullOrEmpty(objAuditResult.What))
                    {
                        objAuditResultOwner.What = objAuditResult.What;
                    }
                    objAuditResultOwner.Where = objAuditResult.Where;
                    objAuditResultOwner.Who = objAuditResult.Who;

                    // First cannot throw here, because ContainsKey("Owners") was checked above.
                    KeyValuePair<string, string> keypair = objAuditResult.CommandletParameter.Where(item => item.Key == "Owners").First();

                    objAuditResultOwner.Operation = "Owner Modified";

                    objAuditResult.CommandletParameter.Remove("Owners");
                    objAuditResultOwner.CommandletParameter = new Dictionary<string, string>();
                    objAuditResultOwner.CommandletParameter.Add(keypair.Key, keypair.Value);
                    objAuditResultList.Add(objAuditResultOwner);
                }
            }
            catch (Exception ex)
            {
                m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "FindOwnerCmdLetAndSplit", DateTime.Now, ex.Message, ex.StackTrace);
            }


            return ownerChanged;
        }

        /// <summary>
        /// Object-type filter. AllOnly accepts everything, including an empty type. Otherwise an
        /// empty type is rejected, "Mailbox" is always accepted, and any other type must appear
        /// exactly (case-sensitive) in objectListSelection.
        /// </summary>
        private bool IsObjectFilter(
            string wizardObjectType,
            ObjectToAuditSelectionRule objectComboSelection,
            List<string> objectListSelection)
        {
            // Checked before the empty-type test, so with AllOnly even records whose type is empty
            // pass.
            if (objectComboSelection == ObjectToAuditSelectionRule.AllOnly)
            {
                return true;
            }

            if (String.IsNullOrEmpty(wizardObjectType))
            {
                return false;
            }

            // Mailbox passes regardless of the list, because mailbox records are narrowed
            // separately by IsMailboxFilter.
            if (wizardObjectType == "Mailbox")
            {
                return true;
            }

            if (objectListSelection.Contains(wizardObjectType))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Mailbox filter based on substrings of the modified object's path. With the entry
        /// "user1", a path "Users/user1" matches, and so does "Users/user10". AllOnly accepts all
        /// paths. SelectedOnly accepts a path only if some entry occurs in it. Any other rule
        /// rejects a path only if some entry occurs in it.
        /// </summary>
        private bool IsMailboxFilter(
                    string objectPath,
                    MailboxesToAuditSelectionRule mailboxTypeRule,
                    List<string> mailboxListSel)
        {
            if (mailboxTypeRule == MailboxesToAuditSelectionRule.AllOnly)
            {
                return true;
            }

            if (mailboxTypeRule == MailboxesToAuditSelectionRule.SelectedOnly)
            {
                for (int i = 0; i < mailboxListSel.Count; i++)
                {
                    // Empty entries are skipped because string.Contains("") is true for every
                    // path; without this skip, one blank entry would select, or exclude, every
                    // mailbox.
                    if (mailboxListSel[i] == "")
                    {
                        continue;
                    }

                    if (objectPath.Contains(mailboxListSel[i]))
                    {
                        return true;
                    }
                }
            }
            else//exclude selected
            {
                for (int i = 0; i < mailboxListSel.Count; i++)
                {
                    if (mailboxListSel[i] == "")
                    {
                        continue;
                    }
                    if (objectPath.Contains(mailboxListSel[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            // Reached only by SelectedOnly when no entry matched, including the case of an empty
            // list.
            return false;
        }

        /// <summary>
        /// Returns true only for AllOnly. For the other two rules it returns false in every case,
        /// and the result is carried in MbMatchedList. It fetches the tenant's mailbox tuples with
        /// CExchAuditEnable and appends each Item3 that equals a non-empty entry in mailboxListSel.
        /// </summary>
        private bool IsMailboxFilterMBA(
           MailboxesToAuditSelectionRule mailboxTypeRule,
           List<string> mailboxListSel, string strClientID, string strSecretKey, string strModdomainName, ref List<string> MbMatchedList)
        {
            if (mailboxTypeRule == MailboxesToAuditSelectionRule.AllOnly)
            {
                return true;
            }

            if (mailboxTypeRule == MailboxesToAuditSelectionRule.SelectedOnly)
            {
                // Gives up only when both the client ID and the secret key are empty; if just one
                // is empty, the credential check is still attempted.
                if ((string.IsNullOrEmpty(strClientID)) && (string.IsNullOrEmpty(strSecretKey))) { return false; }
                CExchAuditEnable objEx365 = new CExchAuditEnable(strClientID, strSecretKey, strModdomainName, "");
                if (objEx365.ValidateCredentials())
                {
                    List<Tuple<string, string, string>> lst = objEx365.GetExchEmails();

                    int iLength = lst.Count;
                    // Fewer than two returned entries is treated as failed administrator access
                    // rather than as a tenant with one mailbox.
                    if (iLength < 2)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "IsMailboxFilterMBA", DateTime.Now, "Failed in valid Global Administrator or Exchange Administrator credentials.", "");
                        return false;
                    }
                    else
                    {
                        for (int iter = 0; iter < iLength; iter++)
                        {
                            String strupn = lst[iter].Item3;

                            for (int i = 0; i < mailboxListSel.Count; i++)
                            {
                                if (mailboxListSel[i] == "")
                                {
                                    continue;
                                }
                                // Exact, case-sensitive comparison. An address listed twice in
                                // mailboxListSel is added to MbMatchedList twice, and matches are
                                // added in the order of the fetched list.
                                if (mailboxListSel[i] == strupn)
                                {
                                    MbMatchedList.Add(strupn);
                                }
                            }
                        }
                    }
                    if (lst != null)
                    {
                        lst = null;
                    }
                }
                else
                {
                    m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "IsMailboxFilterMBA", DateTime.Now, "Failed to Fetch the Mailbox List for selected Mailboxes", "");
                    return false;
                }

            }
            else//exclude selected
            {
                // The exclude branch repeats the same fetch and matching, so MbMatchedList holds
                // the matching addresses in both modes; whether they are included or excluded is
                // left to whoever reads the list.
                if ((string.IsNullOrEmpty(strClientID)) && (string.IsNullOrEmpty(strSecretKey))) { return false; }
                CExchAuditEnable objEx365 = new CExchAuditEnable(strClientID, strSecretKey, strModdomainName, "");
                if (objEx365.ValidateCredentials())
                {
                    var lst = objEx365.GetExchEmails();
                    int iLength = lst.Count;
                    if (iLength < 2)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "IsMailboxFilterMBA", DateTime.Now, "Failed in valid Global Administrator or Exchange Administrator credentials.", "");
                        return false;
                    }
                    else
                    {
                        for (int iter = 0; iter < iLength; iter++)
                        {
                            String strupn = lst[iter].Item3;

                            for (int i = 0; i < mailboxListSel.Count; i++)
                            {
                                if (mailboxListSel[i] == "")
                                {
                                    continue;
                                }

                                if (mailboxListSel[i] == strupn)
                                {
                                    MbMatchedList.Add(strupn);
                                }
                            }
                        }
                    }

                    if (lst!=null)
                    {
                        lst = null;
                    }
                }
                else
                {
                    m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "IsMailboxFilterMBA", DateTime.Now, "Failed to Fetch the Mailbox List for Exclude Mailboxes", "");
                    return false;
                }
               

            }
            // Reached after either branch finishes matching, so for SelectedOnly and the other
            // rule the return value is always false.
            return false;
        }


        /// <summary>
        /// Appends a multi-line block for one mailbox operation to strWhat and returns the result.
        /// The block is a header ending in "\r\n\n", followed by "\n"-separated "Label : value"
        /// lines. An unlisted operation returns strWhat unchanged.
        /// </summary>
        private String ReplaceWhatColumn(
            String strOperation,
            String strFolderpath,
            String strItemSubject,
            String strLogontype,
            String strDomain,
            String strWhat,
            String strDestFolderpath,
            String strSourceitemSubject,
            String strFrom,
            String strToolUsed
            )
        {
            switch (strOperation)
            {
                case "Create":
                    // Null arguments are concatenated as empty text, so a missing field appears as
                    // a label with nothing after it.
                    strWhat += "Created Attribute Details   :   \r\n\n" +
                    "In Folder : " + strFolderpath +
                    "\nSubject : " + strItemSubject +
                    "\nLogon Type : " + strLogontype +
                    "\nTool used : " + strToolUsed +
                    "\nFrom : " + strFrom +
                    "\nExchange Server Name : " + strDomain;
                    return strWhat;
                case "Copy":
                    // Copy shows strItemSubject under the "moved" label, whereas Move and
                    // MoveToDeletedItems show strSourceitemSubject.
                    strWhat += "Copied Items Details   :   \r\n\n" +
                    "From Folder : " + strFolderpath +
                     "\nTo Folder : " + strDestFolderpath +
                    "\nSubject of item(s) moved : " + strItemSubject +
                     "\nLogon Type : " + strLogontype +
                     "\nTool used : " + strToolUsed +
                    "\nFrom : " + strFrom +
                    "\nExchange Server Name : " + strDomain;

                    return strWhat;
                case "FolderBind":
                    strWhat += "Folder Accessed Details   :   \r\n\n" +
                    "Folder Name : " + strFolderpath +
                    "\nLogon Type : " + strLogontype +
                    "\nTool used : " + strToolUsed +
                    "\nFrom : " + strFrom +
                    "\nExchange Server Name : " + strDomain;

                    return strWhat;
                case "MessageBind":
                    strWhat += "Item Accessed Details   :   \r\n\n" +
                    "In Folder : " + strFolderpath +
                    "\nSubject : " + strItemSubject +
                    "\nLogon Type : " + strLogontype +
                    "\nTool used : " + strToolUsed +
                    "\nFrom : " + strFrom +
                    "\nExchange Server Name : " + strDomain;

                    return strWhat;
                case "HardDelete":
                    // Delete entries use strSourceitemSubject, and HardDelete has no folder line.
                    strWhat += "Deleted Attribute Details   :   \r\n\n" +
                    "Subject : " + strSourceitemSubject +
                    "\nLogon Type : " + strLogontype +
                    "\nTool used : " + strToolUsed +
                    "\nFrom : " + strFrom +
                    "\nExchange Server Name : " + strDomain;

                    return strWhat;
                case "Move":
                    strWhat += "Moved Items Details   :   \r\n\n" +
                    "From Folder : " + strFolderpath +
                    "\nTo Folder : " + strDestFolderpath +
                    "\nSubject of item(s) moved : " + strSourceitemSubject +
                     "\nLogon Type : " + strLogontype +
                     "\nTool used : " + strToolUsed +
                    "\nFrom : " + strFrom +
                    "\nExchange Server Name : " + strDomain;

                    return strWhat;
                case "MoveToDeletedItems":
                    strWhat += "Moved Items Details   :   \r\n\n" +
                    "From Folder : " + strFolderpath +
                    "\nTo Folder : " + strDestFolderpath +
                    "\nSubject of item(s) deleted : " + strSourceitemSubject +
                     "\nLogon Type : " + strLogontype +
                     "\nTool used : " + strToolUsed +
                    "\nFrom : " + strFrom +
                    "\nExchange Server Name : " + strDomain;

                    return strWhat;
                case "SoftDelete":
                    strWhat += "Deleted Accessed Details   :   \r\n\n" +
                    "From Folder : " + strFolderpath +
                    "\nSubject : " + strSourceitemSubject +
                    "\nLogon Type : " + strLogontype +
                    "\nTool used : " + strToolUsed +
                    "\nFrom : " + strFrom +
                    "\nExchange Server Name : " + strDomain;

                    return strWhat;
                case "Update":
                    // Update shows only the subject and the connection details; no folder path is
                    // included.
                    strWhat += "Updated Attribute Details   :  \r\n\n" +
                    "Subject : " + strItemSubject +
                    "\nLogon Type : " + strLogontype +
                    "\nTool used : " + strToolUsed +
                    "\nFrom : " + strFrom +
                    "\nExchange Server Name : " + strDomain;

                    return strWhat;
                case "SendAs":
                    // SendAs and SendOnBehalf produce identical text, so the operation itself is
                    // not visible in the What value.
                    strWhat += "Sent Mail Details   :   \r\n\n" +
                    "Subject : " + strItemSubject +
                    "\nLogon Type : " + strLogontype +
                    "\nTool used : " + strToolUsed +
                    "\nFrom : " + strFrom +
                    "\nExchange Server Name : " + strDomain;

                    return strWhat;
                case "SendOnBehalf":
                    strWhat += "Sent Mail Details   :   \r\n\n" +
                    "Subject : " + strItemSubject +
                    "\nLogon Type : " + strLogontype +
                    "\nTool used : " + strToolUsed +
                    "\nFrom : " + strFrom +
                    "\nExchange Server Name : " + strDomain;

                    return strWhat;
                // Unknown operations add nothing, so the caller gets back exactly the strWhat it
                // passed in.
                default:
                    return strWhat;
            }
        }
        /// <summary>
        /// Drops the domain info and logger references and forces a collection. A later call to
        /// AuditExchangeOffice365 then fails at its first log call, and because the catch also uses
        /// the logger, that exception escapes the method.
        /// </summary>
        public void Dispose()
        {
            m_sourceDomainInfo = null;
            m_errorAndLog = null;
            GC.Collect();
        }
    }
}
