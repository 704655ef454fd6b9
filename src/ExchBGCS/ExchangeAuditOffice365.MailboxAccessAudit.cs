/*
 * Turns a batch of mailbox access audit entries into display records and reports them through a
 * completion callback. It also holds a per-tenant SQLite lookup from an ID to a user name, and a
 * mapper for logon-type codes. MailboxAccessAudit first stamps the connection time in the registry
 * log and asks IsMailboxFilterMBA which owners the selection rule names. It keeps entries whose
 * owner fits the rule and whose operation is one of eleven names, writes the text "null" for empty
 * fields, and has ReplaceWhatColumn build each description. The SQLite class opens or creates its
 * database in its constructor, and CloseDatabase releases it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using ExchMailAuditCS;
namespace ExchBGCS
{
    public partial class ExchangeAuditOffice365 : IDisposable
    {
        /// <summary>
        /// Filters and converts the given entries, then reports the outcome through
        /// ExchangeAuditCompleteMBA. It reports success with the list of kept records, or failure
        /// with the exception message if anything in the try block throws. Each path makes exactly
        /// one completion call and then returns.
        /// </summary>
        public void MailboxAccessAudit(List<CMailBoxAuditLogList> objCMailBoxAuditLogList)
        {
            // Event arguments filled on both paths. Only the success path attaches the record
            // list.
            ExchangeAuditFinishEventArgsMBA e = new ExchangeAuditFinishEventArgsMBA();
            // Collects kept records in input order. It is handed to the callback even when empty.
            List<AuditO365Result> auditResultList = new List<AuditO365Result>();
            string previousTimeString = string.Empty;

            try
            {
                // Formatted with a fixed pattern and the invariant culture, so the logged text
                // looks the same whatever the machine's regional settings are.
                string strTimeNow = "Connection successful on : " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
              
                // Both registry writes happen before any entry is processed, so the connection
                // time is recorded even if the batch later fails.
                m_errorAndLog.WriteLogToRegistryMBA("AG_COMM", m_sourceDomainInfo.DomainName, "AG_COMM", strTimeNow);
                m_errorAndLog.WriteLogToRegistryMBA("MAA_COMM", m_sourceDomainInfo.DomainName, "MBAAG_COMM", strTimeNow); 
                // Becomes true once at least one record is kept. Only then is the MBAChanges time
                // written.
                bool dataFound = false;
                bool matchfound = false;
                List<string> matchedUpnList = new List<string>();
                // IsMailboxFilterMBA fills matchedUpnList and returns a flag. The branches below
                // use the flag together with the rule: All needs it true, while SelectedOnly and
                // AllButExcludingSelected need it false and consult matchedUpnList. Any other
                // combination keeps no entries at all.
                matchfound = IsMailboxFilterMBA(this.SourceDomainInfo.MailboxesToAuditSelectionRule, this.SourceDomainInfo.MailboxesToAudit, this.SourceDomainInfo.ClientID, this.SourceDomainInfo.SecretKey, this.SourceDomainInfo.Modern_DomainName, ref matchedUpnList);
                // An empty list skips the loop but still reports success with an empty record
                // list. A null list throws here, which the catch turns into a failure report.
                if (objCMailBoxAuditLogList.Count > 0)
                {
                    foreach (var MailBoxAuditLog in objCMailBoxAuditLogList)
                    {
                   
                            // All rule: every mailbox is audited, so no owner check is made and
                            // only the operation filter below decides.
                            if (matchfound && this.SourceDomainInfo.MailboxesToAuditSelectionRule == MailboxesToAuditSelectionRule.All)
                        {
                            AuditO365Result auditResult = new AuditO365Result();
                             
                            // From and ToolUsed are set here from the raw entry, and both are set
                            // again further down once empty values are handled.
                            auditResult.ActionPerformedOn = MailBoxAuditLog.m_strMailboxResolvedOwnerName;
                            auditResult.ActionPerformedBy = MailBoxAuditLog.m_strLogonUserDisplayName;
                            auditResult.Operation = MailBoxAuditLog.m_strOperation;
                            auditResult.When = MailBoxAuditLog.m_strLastAccessed;
                            auditResult.LogonType = MailBoxAuditLog.m_strLogonType;
                            auditResult.From = MailBoxAuditLog.m_strClientIPAddress;
                            auditResult.ToolUsed = MailBoxAuditLog.m_strClientInfoString;
                            auditResult.DomainName = m_sourceDomainInfo.DomainName;
                            // Only these eleven operation names pass, and List.Contains compares
                            // them exactly and case-sensitively. For example "MessageBind" is
                            // kept, while "messagebind" or "MailboxLogin" are dropped. The
                            // continue moves to the next entry without adding a record.
                            if (!new List<string> { "Create", "Copy", "FolderBind", "MessageBind", "HardDelete", "Move", "MoveToDeletedItems", "SoftDelete", "Update", "SendAs", "SendOnBehalf" }.Contains(auditResult.Operation))
                            {
                                continue;
                            }
                            // Empty or null fields become the literal text "null", so
                            // ReplaceWhatColumn always receives a non-empty string for each of
                            // these values.
                            if (string.IsNullOrEmpty(MailBoxAuditLog.m_strSourceItemSubjectsList))
                            {
                                auditResult.SourceItemSubject = "null";
                            }
                            else
                                auditResult.SourceItemSubject = MailBoxAuditLog.m_strSourceItemSubjectsList;

                            if (string.IsNullOrEmpty(MailBoxAuditLog.m_strItemSubject)
                           )
                            {
                                auditResult.ItemSubject = "null";
                            }
                            else
                                auditResult.ItemSubject = MailBoxAuditLog.m_strItemSubject;

                            if (string.IsNullOrEmpty(MailBoxAuditLog.m_strFolderPathName))
                            {
                                auditResult.FolderPath = "null";
                            }
                            else
                                auditResult.FolderPath = MailBoxAuditLog.m_strFolderPathName;

                            if (string.IsNullOrEmpty(MailBoxAuditLog.m_strDestFolderPathName))
                            {
                                auditResult.DestFolderPath = "null";
                            }
                            else
                                auditResult.DestFolderPath = MailBoxAuditLog.m_strDestFolderPathName;

                            if (string.IsNullOrEmpty(MailBoxAuditLog.m_strClientIPAddress))
                            {
                                auditResult.From = "null";
                            }
                            else
                                auditResult.From = MailBoxAuditLog.m_strClientIPAddress;

                            // ToolUsed is chosen in three ways: "null" when there is no client
                            // info, the trimmed client info otherwise, and the process name when
                            // the client info is the generic RPC marker.
                            if (string.IsNullOrEmpty(MailBoxAuditLog.m_strClientInfoString))
                            {
                                auditResult.ToolUsed = "null";
                            }
                            else
                            {
                                auditResult.ToolUsed = MailBoxAuditLog.m_strClientInfoString.Trim();
                                // The comparison runs after Trim, so " Client=MSExchangeRPC "
                                // matches too. With process name "OUTLOOK.EXE" the tool becomes
                                // "OUTLOOK.EXE", and with no process name it becomes "null". A
                                // value such as "Client=OWA" is kept as it is.
                                if (auditResult.ToolUsed == "Client=MSExchangeRPC")
                                {
                                    if (String.IsNullOrEmpty(MailBoxAuditLog.m_strClientProcessName))
                                    {
                                        auditResult.ToolUsed = "null";
                                    }
                                    else
                                        auditResult.ToolUsed = MailBoxAuditLog.m_strClientProcessName;
                                }
                            }

                            // Header line that starts the description: who, on whose mailbox,
                            // which operation and when, ending in CRLF. ReplaceWhatColumn receives
                            // it with the normalised fields and returns the full text.
                            string whatHeader = "Action Performed on : " + auditResult.ActionPerformedOn + "      Action Performed by : " + auditResult.ActionPerformedBy + "      Operation : " + auditResult.Operation + "      Time of action : " + auditResult.When + "\r\n";
                            string what = ReplaceWhatColumn(auditResult.Operation, auditResult.FolderPath, auditResult.ItemSubject, auditResult.LogonType, auditResult.DomainName, whatHeader,auditResult.DestFolderPath,auditResult.SourceItemSubject,auditResult.From,auditResult.ToolUsed);

                            auditResult.What = what;
                            if (previousTimeString == auditResult.When)
                            {
                                auditResult.SkipRecord = true;
                            }
                            // Only entries that passed both the rule and the operation filter
                            // reach this point.
                            auditResultList.Add(auditResult);

                            dataFound = true;

                        }

                        else if (matchfound == false && this.SourceDomainInfo.MailboxesToAuditSelectionRule == MailboxesToAuditSelectionRule.SelectedOnly)
                        {

                            string ownerUpn = MailBoxAuditLog.m_strMailboxOwnerUPN;
                            if (matchedUpnList.Contains(ownerUpn))

                            {
                                AuditO365Result auditResult = new AuditO365Result();
                                auditResult.ActionPerformedOn = MailBoxAuditLog.m_strMailboxResolvedOwnerName;
                                auditResult.ActionPerformedBy = MailBoxAuditLog.m_strLogonUserDisplayName;
                                auditResult.Operation = MailBoxAuditLog.m_strOperation;
                                auditResult.When = MailBoxAuditLog.m_strLastAccessed;
                                auditResult.LogonType = MailBoxAuditLog.m_strLogonType;
                                auditResult.From = MailBoxAuditLog.m_strClientIPAddress;
                                
                                auditResult.ToolUsed = MailBoxAuditLog.m_strClientInfoString;
                                auditResult.DomainName = m_sourceDomainInfo.DomainName;
                                // Same operation filter as in the All branch. Entries from
                                // selected mailboxes are still dropped when their operation is not
                                // listed.
                                if (!new List<string> { "Create", "Copy", "FolderBind", "MessageBind", "HardDelete", "Move", "MoveToDeletedItems", "SoftDelete", "Update", "SendAs", "SendOnBehalf" }.Contains(auditResult.Operation))
                                {
                                    continue;
                                }
                                if (string.IsNullOrEmpty(MailBoxAuditLog.m_strSourceItemSubjectsList))
                                {
                                    auditResult.SourceItemSubject = "null";
                                }
                                else
                                    auditResult.SourceItemSubject = MailBoxAuditLog.m_strSourceItemSubjectsList;

                                if (string.IsNullOrEmpty(MailBoxAuditLog.m_strItemSubject)
                               )
                                {
                                    auditResult.ItemSubject = "null";
                                }
                                else
                                    auditResult.ItemSubject = MailBoxAuditLog.m_strItemSubject;

                                if (string.IsNullOrEmpty(MailBoxAuditLog.m_strFolderPathName))
                                {
                                    auditResult.FolderPath = "null";
                                }
                                else
                                    auditResult.FolderPath = MailBoxAuditLog.m_strFolderPathName;

                                if (string.IsNullOrEmpty(MailBoxAuditLog.m_strDestFolderPathName))
                                {
                                    auditResult.DestFolderPath = "null";
                                }
                                else
                                    auditResult.DestFolderPath = MailBoxAuditLog.m_strDestFolderPathName;

                                if (string.IsNullOrEmpty(MailBoxAuditLog.m_strClientIPAddress))
                                {
                                    auditResult.From = "null";
                                }
                                else
                                    auditResult.From = MailBoxAuditLog.m_strClientIPAddress;

                                // Same tool selection as above: trimmed client info, replaced by
                                // the process name for the RPC marker.
                                if (string.IsNullOrEmpty(MailBoxAuditLog.m_strClientInfoString))
                                {
                                    auditResult.ToolUsed = "null";
                                }
                                else
                                {
                                    auditResult.ToolUsed = MailBoxAuditLog.m_strClientInfoString.Trim();
                                    if (auditResult.ToolUsed == "Client=MSExchangeRPC")
                                    {
                                        if (String.IsNullOrEmpty(MailBoxAuditLog.m_strClientProcessName))
                                        {
                                            auditResult.ToolUsed = "null";
                                        }
                                        else
                                            auditResult.ToolUsed = MailBoxAuditLog.m_strClientProcessName;
                                    }
                                } 

                                    // Same header layout as the other branches, so every kept
                                    // record reads alike whichever rule selected it.
                                    string whatHeader = "Action Performed on : " + auditResult.ActionPerformedOn + "      Action Performed by : " + auditResult.ActionPerformedBy + "      Operation : " + auditResult.Operation + "      Time of action : " + auditResult.When + "\r\n";
                                string what = ReplaceWhatColumn(auditResult.Operation, auditResult.FolderPath, auditResult.ItemSubject, auditResult.LogonType, auditResult.DomainName, whatHeader,auditResult.DestFolderPath,auditResult.SourceItemSubject,auditResult.From,auditResult.ToolUsed);
                                                                                                   
                                auditResult.What = what;

                                if (previousTimeString == auditResult.When)
                                {
                                    auditResult.SkipRecord = true;
                                }
                                auditResultList.Add(auditResult);

                                dataFound = true;
                            }

                        }
                        else if (matchfound == false && this.SourceDomainInfo.MailboxesToAuditSelectionRule == MailboxesToAuditSelectionRule.AllButExcludingSelected)
                        {

                            // AllButExcludingSelected rule: the reverse of SelectedOnly. An entry
                            // is kept unless its owner UPN appears in matchedUpnList, so owners
                            // that match nothing in the list are audited.
                            string ownerUpn = MailBoxAuditLog.m_strMailboxOwnerUPN;
                            if (!matchedUpnList.Contains(ownerUpn))

                            {
                                AuditO365Result auditResult = new AuditO365Result();
                                auditResult.ActionPerformedOn = MailBoxAuditLog.m_strMailboxResolvedOwnerName;
                                auditResult.ActionPerformedBy = MailBoxAuditLog.m_strLogonUserDisplayName;
                                auditResult.Operation = MailBoxAuditLog.m_strOperation;
                                auditResult.When = MailBoxAuditLog.m_strLastAccessed;
                                auditResult.LogonType = MailBoxAuditLog.m_strLogonType;
                                auditResult.From = MailBoxAuditLog.m_strClientIPAddress;
                                auditResult.ToolUsed = MailBoxAuditLog.m_strClientInfoString;
                                auditResult.DomainName = m_sourceDomainInfo.DomainName;
                                // Here the operation filter wraps the work instead of using
                                // continue. The effect is the same: unlisted operations add no
                                // record.
                                if (new List<string> { "Create", "Copy", "FolderBind", "MessageBind", "HardDelete", "Move", "MoveToDeletedItems", "SoftDelete", "Update", "SendAs", "SendOnBehalf" }.Contains(auditResult.Operation))
                                {
                                    if (string.IsNullOrEmpty(MailBoxAuditLog.m_strSourceItemSubjectsList))
                                    {
                                        auditResult.SourceItemSubject = "null";
                                    }
                                    else
                                        auditResult.SourceItemSubject = MailBoxAuditLog.m_strSourceItemSubjectsList;

                                    if (string.IsNullOrEmpty(MailBoxAuditLog.m_strItemSubject)
                                   )
                                    {
                                        auditResult.ItemSubject = "null";
                                    }
                                    else
                                        auditResult.ItemSubject = MailBoxAuditLog.m_strItemSubject;

                                    if (string.IsNullOrEmpty(MailBoxAuditLog.m_strFolderPathName))
                                    {
                                        auditResult.FolderPath = "null";
                                    }
                                    else
                                        auditResult.FolderPath = MailBoxAuditLog.m_strFolderPathName;

                                    if (string.IsNullOrEmpty(MailBoxAuditLog.m_strDestFolderPathName))
                                    {
                                        auditResult.DestFolderPath = "null";
                                    }
                                    else
                                        auditResult.DestFolderPath = MailBoxAuditLog.m_strDestFolderPathName;

                                    if (string.IsNullOrEmpty(MailBoxAuditLog.m_strClientIPAddress))
                                    {
                                        auditResult.From = "null";
                                    }
                                    else
                                        auditResult.From = MailBoxAuditLog.m_strClientIPAddress;

                                    // Same tool selection as in the other branches.
                                    if (string.IsNullOrEmpty(MailBoxAuditLog.m_strClientInfoString))
                                    {
                                        auditResult.ToolUsed = "null";
                                    }
                                    else
                                    {
                                        auditResult.ToolUsed = MailBoxAuditLog.m_strClientInfoString.Trim();
                                        if (auditResult.ToolUsed == "Client=MSExchangeRPC")
                                        {
                                            if (String.IsNullOrEmpty(MailBoxAuditLog.m_strClientProcessName))
                                            {
                                                auditResult.ToolUsed = "null";
                                            }
                                            else
                                                auditResult.ToolUsed = MailBoxAuditLog.m_strClientProcessName;
                                        }
                                    }

                                        // Same header layout as in the other branches.
                                        string whatHeader = "Action Performed on : " + auditResult.ActionPerformedOn + "      Action Performed by : " + auditResult.ActionPerformedBy + "      Operation : " + auditResult.Operation + "      Time of action : " + auditResult.When + "\r\n";
                                    string what = ReplaceWhatColumn(auditResult.Operation, auditResult.FolderPath, auditResult.ItemSubject, auditResult.LogonType, auditResult.DomainName, whatHeader,auditResult.DestFolderPath,auditResult.SourceItemSubject,auditResult.From,auditResult.ToolUsed);
        
                                    auditResult.What = what;

                                    if (previousTimeString == auditResult.When)
                                    {
                                        auditResult.SkipRecord = true;
                                    }
                                    // Kept records from all three branches go into the one list,
                                    // in the order of the input entries.
                                    auditResultList.Add(auditResult);
                                    dataFound = true;
                                }
                            }

                        }

                    }
                }
                    
                 // Forces a full garbage collection once the batch has been processed, before the
                 // registry write and the callback.
                 GC.Collect();


                // The processed time is written only when at least one record was kept. A batch
                // that yields nothing leaves the previous MBAChanges value as it was.
                if (dataFound)
                {
                    string strTimeProcessed = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);                 
                    m_errorAndLog.WriteLogToRegistryMBA("MBAChanges", m_sourceDomainInfo.DomainName, "MBAChanges", strTimeProcessed);
                }
                
            }
            catch (Exception exc)
            {
                // The outer exception is logged with its message and stack trace under this class
                // and method name.
                m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "MailboxAccessAudit", DateTime.Now, exc.Message, exc.StackTrace);

                // The domain name is appended straight onto the inner message, with no separator.
                if (exc.InnerException != null)
                    m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "MailboxAccessAudit", DateTime.Now,  exc.InnerException.Message  + m_sourceDomainInfo.DomainName, Convert.ToString(exc.InnerException.StackTrace));
                // Failure is reported without a record list, even if some records were built
                // before the exception.
                e.Success = false;
                e.ErrorString = exc.Message;
                ExchangeAuditCompleteMBA(m_sourceDomainInfo, e);
                // Returning here stops the success report below from also being sent.
                return;
            }
            // Reached only when the try block finished. Exceptions thrown by this completion call
            // are not caught here.
            e.Success = true;
            e.AuditDataListMBA = auditResultList;
            ExchangeAuditCompleteMBA(m_sourceDomainInfo, e);
        }




        /// <summary>
        /// Per-tenant SQLite store that maps an ID string (SID_INFO) to a name (USR_P_NAME). Every
        /// database error is swallowed, so a lookup falls back to returning its input.
        /// </summary>
        public class CSqlLiteHandlerResolveUserId
        {
            /// <summary>
            /// Assigned in the constructor. Every method checks it for null before use.
            /// </summary>
            private System.Data.SQLite.SQLiteConnection m_objSQLite;

            /// <summary>
            /// Closes the connection and ignores any error, so callers need no error handling
            /// around it.
            /// </summary>
            public void CloseDatabase()
            {
                try
                {
                    if (m_objSQLite != null)
                    {
                        m_objSQLite.Close();
                    }
                }
                catch (Exception)
                {
                }
            }

            public CSqlLiteHandlerResolveUserId(string strTanentId)
            {
                // The file name is removed from the executable path. For "C:\App\Svc.exe",
                // LastIndexOf finds the last backslash and Substring keeps "C:\App".
                string strDbPath = Application.ExecutablePath;
                int ind = strDbPath.LastIndexOf(Path.DirectorySeparatorChar);
                strDbPath = strDbPath.Substring(0, ind);

                // Ensures a trailing backslash before the folder name is added, giving "C:\App\"
                // in the example.
                if (strDbPath[strDbPath.Length - 1] != '\\')
                {
                    strDbPath = strDbPath + "\\";
                }

                // Database files live in a ProcessedDb folder beside the executable, which is
                // created if missing.
                strDbPath = strDbPath + "ProcessedDb" + @"\";

                if (Directory.Exists(strDbPath) == false)
                {
                    Directory.CreateDirectory(strDbPath);
                }

                // The tenant ID is used as the file name as it is, without an extension, giving
                // one database per tenant, e.g. "C:\App\ProcessedDb\" followed by the ID.
                strDbPath = strDbPath + strTanentId;


                // New = true is added only when the file does not exist yet. An existing file is
                // opened as it is.
                if (File.Exists(strDbPath))
                {
                    m_objSQLite = new System.Data.SQLite.SQLiteConnection("Data Source=" + "\"" + strDbPath + "\"" + ";Version=3;");
                }
                else
                {
                    m_objSQLite = new SQLiteConnection("Data Source=" + "\"" + strDbPath + "\"" + ";Version=3;New = true");
                }



                try
                {
                    // If Open fails, the commands below throw and are also ignored. Every later
                    // lookup then returns its input, and every insert does nothing.
                    m_objSQLite.Open();
                }
                catch (Exception)
                {
                }


                try
                {
                    if (m_objSQLite != null)
                    {
                        // Synchronous off and an in-memory journal speed up writes, at the cost of
                        // possible loss or damage to recent changes if the process or machine
                        // stops mid-write.
                        var cmd = new System.Data.SQLite.SQLiteCommand("PRAGMA synchronous = OFF", m_objSQLite);

                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "PRAGMA journal_mode = MEMORY";

                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception)
                {
                }

                //Create Tables if not exist
                try
                {
                    if (m_objSQLite != null)
                    {
                        // The table has no primary key or unique constraint. Duplicate IDs are
                        // kept out only by the check in InsertRecord.
                        System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand("CREATE TABLE IF NOT EXISTS 'USER_INFO' ( " +
                            " SID_INFO TEXT " +
                                " , USR_P_NAME TEXT " +
                               " " +
                            " ) ", m_objSQLite);
                        command.ExecuteNonQuery();


                        // Index on the lookup column, so the WHERE clause in GetResolvedSid does
                        // not scan the whole table.
                        command.CommandText = "CREATE INDEX IF NOT EXISTS USER_INFO_SID_INFO_idx ON USER_INFO (" + "SID_INFO" + ");";

                        command.ExecuteNonQuery();


                    }
                }
                catch (Exception)
                {
                }

            }

            /// <summary>
            /// Returns the stored name for the given ID, or the ID itself when there is no row, no
            /// connection or any error. A NULL stored name makes GetString throw, so that case also
            /// returns the ID.
            /// </summary>
            public string GetResolvedSid(string strcontentId)
            {
                string strRetVal = strcontentId;

                try
                {
                    if (m_objSQLite != null)
                    {

                        using System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand("select USR_P_NAME from USER_INFO where SID_INFO = @strcontentId LIMIT 1", m_objSQLite);
                        // The ID is bound as a parameter rather than concatenated, so quotes in it
                        // cannot change the SQL.
                        command.Parameters.AddWithValue("@strcontentId", strcontentId);

                        using System.Data.SQLite.SQLiteDataReader sqlReader = command.ExecuteReader();

                        // LIMIT 1 and the return inside the loop mean only the first matching row
                        // is ever read.
                        if (sqlReader.HasRows)
                        {
                            while (sqlReader.Read())
                            {
                                return sqlReader.GetString(0);
                            }
                        }

                    }
                }
                catch (Exception)
                {
                }

                // Fallback when nothing was found. Callers tell a hit from a miss by comparing the
                // result with what they passed in.
                return strRetVal;
            }

            /// <summary>
            /// Adds an ID-to-name row unless a lookup already resolves that ID. Errors are ignored,
            /// so a failed insert looks the same to the caller as a successful one.
            /// </summary>
            public void InsertRecord(string strSID_INFO, string strUSR_P_NAME)
            {
                try
                {
                    // A different result means a mapping already exists, so nothing is inserted. A
                    // row whose stored name equals its own ID looks like a miss, so this check
                    // does not prevent another row for that ID.
                    if (GetResolvedSid(strSID_INFO) != strSID_INFO)
                        return;

                    if (m_objSQLite != null)
                    {
                        string CmdText = "INSERT INTO USER_INFO (" +
                            " SID_INFO " +
                                  " , USR_P_NAME " +

                            " ) VALUES(" +
                            " @strSID_INFO" +
                            " , @strUSR_P_NAME" +


                            " )";


                        System.Data.SQLite.SQLiteCommand sqlite_cmd;
                        // Both values are bound as parameters, in the same way as in the lookup.
                        sqlite_cmd = new System.Data.SQLite.SQLiteCommand(CmdText, m_objSQLite);
                        sqlite_cmd.Parameters.AddWithValue("@strSID_INFO", strSID_INFO);
                        sqlite_cmd.Parameters.AddWithValue("@strUSR_P_NAME", strUSR_P_NAME);

                        sqlite_cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception)
                {
                }
            }

        }

        
        public partial class CWebHook
        {
            private OAuthMessageHandler messageHandler = null;
            public ErrorAndLog m_errorAndLog;
            
            /// <summary>
            /// Maps numeric logon-type codes to names: "0" Owner, "1" Admin, "2" Delegated, "6"
            /// DelegatedAdmin.
            /// </summary>
            public string GetLogonType(string str)
            {
                if (str == "0")
                    return "Owner";
                else if (str == "1")
                    return "Admin";
                else if (str == "2")
                    return "Delegated";
                else if (str == "6")
                    return "DelegatedAdmin";
                // Any other value is returned as given, so "3" stays "3" and null stays null.
                return str;
            }

        }
    }
}
