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
        public void MailboxAccessAudit(List<CMailBoxAuditLogList> objCMailBoxAuditLogList)
        {
            ExchangeAuditFinishEventArgsMBA e = new ExchangeAuditFinishEventArgsMBA();
            List<AuditO365Result> ldata = new List<AuditO365Result>();
            string previousTimeString = string.Empty;

            try
            {
                string strTimeNow = "Connection successful on : " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
              
                m_errorAndLog.WriteLogToRegistryMBA("AG_COMM", m_sourceDomainInfo.DomainName, "AG_COMM", strTimeNow);
                m_errorAndLog.WriteLogToRegistryMBA("MAA_COMM", m_sourceDomainInfo.DomainName, "MBAAG_COMM", strTimeNow); 
                bool dataFound = false;
                bool matchfound = false;
                List<string> localList = new List<string>();
                matchfound = IsMailboxFilterMBA(this.SourceDomainInfo.MailboxesToAuditSelectionRule, this.SourceDomainInfo.MailboxesToAudit, this.SourceDomainInfo.ClientID, this.SourceDomainInfo.SecretKey, this.SourceDomainInfo.Modern_DomainName, ref localList);
                if (objCMailBoxAuditLogList.Count > 0)
                {
                    foreach (var MailBoxAuditLog in objCMailBoxAuditLogList)
                    {
                   
                            if (matchfound && this.SourceDomainInfo.MailboxesToAuditSelectionRule == MailboxesToAuditSelectionRule.All)
                        {
                            AuditO365Result ttdata = new AuditO365Result();
                             
                            ttdata.ActionPerformedOn = MailBoxAuditLog.m_strMailboxResolvedOwnerName;
                            ttdata.ActionPerformedBy = MailBoxAuditLog.m_strLogonUserDisplayName;
                            ttdata.Operation = MailBoxAuditLog.m_strOperation;
                            ttdata.When = MailBoxAuditLog.m_strLastAccessed;
                            ttdata.LogonType = MailBoxAuditLog.m_strLogonType;
                            ttdata.From = MailBoxAuditLog.m_strClientIPAddress;
                            ttdata.ToolUsed = MailBoxAuditLog.m_strClientInfoString;
                            ttdata.DomainName = m_sourceDomainInfo.DomainName;
                            if (!new List<string> { "Create", "Copy", "FolderBind", "MessageBind", "HardDelete", "Move", "MoveToDeletedItems", "SoftDelete", "Update", "SendAs", "SendOnBehalf" }.Contains(ttdata.Operation))
                            {
                                continue;
                            }
                            if (string.IsNullOrEmpty(MailBoxAuditLog.m_strSourceItemSubjectsList))
                            {
                                ttdata.SourceItemSubject = "null";
                            }
                            else
                                ttdata.SourceItemSubject = MailBoxAuditLog.m_strSourceItemSubjectsList;

                            if (string.IsNullOrEmpty(MailBoxAuditLog.m_strItemSubject)
                           )
                            {
                                ttdata.ItemSubject = "null";
                            }
                            else
                                ttdata.ItemSubject = MailBoxAuditLog.m_strItemSubject;

                            if (string.IsNullOrEmpty(MailBoxAuditLog.m_strFolderPathName))
                            {
                                ttdata.FolderPath = "null";
                            }
                            else
                                ttdata.FolderPath = MailBoxAuditLog.m_strFolderPathName;

                            if (string.IsNullOrEmpty(MailBoxAuditLog.m_strDestFolderPathName))
                            {
                                ttdata.DestFolderPath = "null";
                            }
                            else
                                ttdata.DestFolderPath = MailBoxAuditLog.m_strDestFolderPathName;

                            if (string.IsNullOrEmpty(MailBoxAuditLog.m_strClientIPAddress))
                            {
                                ttdata.From = "null";
                            }
                            else
                                ttdata.From = MailBoxAuditLog.m_strClientIPAddress;

                            if (string.IsNullOrEmpty(MailBoxAuditLog.m_strClientInfoString))
                            {
                                ttdata.ToolUsed = "null";
                            }
                            else
                            {
                                ttdata.ToolUsed = MailBoxAuditLog.m_strClientInfoString.Trim();
                                if (ttdata.ToolUsed == "Client=MSExchangeRPC")
                                {
                                    if (String.IsNullOrEmpty(MailBoxAuditLog.m_strClientProcessName))
                                    {
                                        ttdata.ToolUsed = "null";
                                    }
                                    else
                                        ttdata.ToolUsed = MailBoxAuditLog.m_strClientProcessName;
                                }
                            }

                            string tempS = "Action Performed on : " + ttdata.ActionPerformedOn + "      Action Performed by : " + ttdata.ActionPerformedBy + "      Operation : " + ttdata.Operation + "      Time of action : " + ttdata.When + "\r\n";
                            string whatfind = ReplaceWhatColumn(ttdata.Operation, ttdata.FolderPath, ttdata.ItemSubject, ttdata.LogonType, ttdata.DomainName, tempS,ttdata.DestFolderPath,ttdata.SourceItemSubject,ttdata.From,ttdata.ToolUsed);

                            ttdata.What = whatfind;
                            if (previousTimeString == ttdata.When)
                            {
                                ttdata.SkipRecord = true;
                            }
                            ldata.Add(ttdata);

                            dataFound = true;

                        }

                        else if (matchfound == false && this.SourceDomainInfo.MailboxesToAuditSelectionRule == MailboxesToAuditSelectionRule.SelectedOnly)
                        {

                            string Aukey = MailBoxAuditLog.m_strMailboxOwnerUPN;
                            if (localList.Contains(Aukey))

                            {
                                AuditO365Result ttdata = new AuditO365Result();
                                ttdata.ActionPerformedOn = MailBoxAuditLog.m_strMailboxResolvedOwnerName;
                                ttdata.ActionPerformedBy = MailBoxAuditLog.m_strLogonUserDisplayName;
                                ttdata.Operation = MailBoxAuditLog.m_strOperation;
                                ttdata.When = MailBoxAuditLog.m_strLastAccessed;
                                ttdata.LogonType = MailBoxAuditLog.m_strLogonType;
                                ttdata.From = MailBoxAuditLog.m_strClientIPAddress;
                                
                                ttdata.ToolUsed = MailBoxAuditLog.m_strClientInfoString;
                                ttdata.DomainName = m_sourceDomainInfo.DomainName;
                                if (!new List<string> { "Create", "Copy", "FolderBind", "MessageBind", "HardDelete", "Move", "MoveToDeletedItems", "SoftDelete", "Update", "SendAs", "SendOnBehalf" }.Contains(ttdata.Operation))
                                {
                                    continue;
                                }
                                if (string.IsNullOrEmpty(MailBoxAuditLog.m_strSourceItemSubjectsList))
                                {
                                    ttdata.SourceItemSubject = "null";
                                }
                                else
                                    ttdata.SourceItemSubject = MailBoxAuditLog.m_strSourceItemSubjectsList;

                                if (string.IsNullOrEmpty(MailBoxAuditLog.m_strItemSubject)
                               )
                                {
                                    ttdata.ItemSubject = "null";
                                }
                                else
                                    ttdata.ItemSubject = MailBoxAuditLog.m_strItemSubject;

                                if (string.IsNullOrEmpty(MailBoxAuditLog.m_strFolderPathName))
                                {
                                    ttdata.FolderPath = "null";
                                }
                                else
                                    ttdata.FolderPath = MailBoxAuditLog.m_strFolderPathName;

                                if (string.IsNullOrEmpty(MailBoxAuditLog.m_strDestFolderPathName))
                                {
                                    ttdata.DestFolderPath = "null";
                                }
                                else
                                    ttdata.DestFolderPath = MailBoxAuditLog.m_strDestFolderPathName;

                                if (string.IsNullOrEmpty(MailBoxAuditLog.m_strClientIPAddress))
                                {
                                    ttdata.From = "null";
                                }
                                else
                                    ttdata.From = MailBoxAuditLog.m_strClientIPAddress;

                                if (string.IsNullOrEmpty(MailBoxAuditLog.m_strClientInfoString))
                                {
                                    ttdata.ToolUsed = "null";
                                }
                                else
                                {
                                    ttdata.ToolUsed = MailBoxAuditLog.m_strClientInfoString.Trim();
                                    if (ttdata.ToolUsed == "Client=MSExchangeRPC")
                                    {
                                        if (String.IsNullOrEmpty(MailBoxAuditLog.m_strClientProcessName))
                                        {
                                            ttdata.ToolUsed = "null";
                                        }
                                        else
                                            ttdata.ToolUsed = MailBoxAuditLog.m_strClientProcessName;
                                    }
                                } 

                                    string tempS = "Action Performed on : " + ttdata.ActionPerformedOn + "      Action Performed by : " + ttdata.ActionPerformedBy + "      Operation : " + ttdata.Operation + "      Time of action : " + ttdata.When + "\r\n";
                                string whatfind = ReplaceWhatColumn(ttdata.Operation, ttdata.FolderPath, ttdata.ItemSubject, ttdata.LogonType, ttdata.DomainName, tempS,ttdata.DestFolderPath,ttdata.SourceItemSubject,ttdata.From,ttdata.ToolUsed);
                                                                                                   
                                ttdata.What = whatfind;

                                if (previousTimeString == ttdata.When)
                                {
                                    ttdata.SkipRecord = true;
                                }
                                ldata.Add(ttdata);

                                dataFound = true;
                            }

                        }
                        else if (matchfound == false && this.SourceDomainInfo.MailboxesToAuditSelectionRule == MailboxesToAuditSelectionRule.AllButExcludingSelected)
                        {

                            string Aukey = MailBoxAuditLog.m_strMailboxOwnerUPN;
                            if (!localList.Contains(Aukey))

                            {
                                AuditO365Result ttdata = new AuditO365Result();
                                ttdata.ActionPerformedOn = MailBoxAuditLog.m_strMailboxResolvedOwnerName;
                                ttdata.ActionPerformedBy = MailBoxAuditLog.m_strLogonUserDisplayName;
                                ttdata.Operation = MailBoxAuditLog.m_strOperation;
                                ttdata.When = MailBoxAuditLog.m_strLastAccessed;
                                ttdata.LogonType = MailBoxAuditLog.m_strLogonType;
                                ttdata.From = MailBoxAuditLog.m_strClientIPAddress;
                                ttdata.ToolUsed = MailBoxAuditLog.m_strClientInfoString;
                                ttdata.DomainName = m_sourceDomainInfo.DomainName;
                                if (new List<string> { "Create", "Copy", "FolderBind", "MessageBind", "HardDelete", "Move", "MoveToDeletedItems", "SoftDelete", "Update", "SendAs", "SendOnBehalf" }.Contains(ttdata.Operation))
                                {
                                    if (string.IsNullOrEmpty(MailBoxAuditLog.m_strSourceItemSubjectsList))
                                    {
                                        ttdata.SourceItemSubject = "null";
                                    }
                                    else
                                        ttdata.SourceItemSubject = MailBoxAuditLog.m_strSourceItemSubjectsList;

                                    if (string.IsNullOrEmpty(MailBoxAuditLog.m_strItemSubject)
                                   )
                                    {
                                        ttdata.ItemSubject = "null";
                                    }
                                    else
                                        ttdata.ItemSubject = MailBoxAuditLog.m_strItemSubject;

                                    if (string.IsNullOrEmpty(MailBoxAuditLog.m_strFolderPathName))
                                    {
                                        ttdata.FolderPath = "null";
                                    }
                                    else
                                        ttdata.FolderPath = MailBoxAuditLog.m_strFolderPathName;

                                    if (string.IsNullOrEmpty(MailBoxAuditLog.m_strDestFolderPathName))
                                    {
                                        ttdata.DestFolderPath = "null";
                                    }
                                    else
                                        ttdata.DestFolderPath = MailBoxAuditLog.m_strDestFolderPathName;

                                    if (string.IsNullOrEmpty(MailBoxAuditLog.m_strClientIPAddress))
                                    {
                                        ttdata.From = "null";
                                    }
                                    else
                                        ttdata.From = MailBoxAuditLog.m_strClientIPAddress;

                                    if (string.IsNullOrEmpty(MailBoxAuditLog.m_strClientInfoString))
                                    {
                                        ttdata.ToolUsed = "null";
                                    }
                                    else
                                    {
                                        ttdata.ToolUsed = MailBoxAuditLog.m_strClientInfoString.Trim();
                                        if (ttdata.ToolUsed == "Client=MSExchangeRPC")
                                        {
                                            if (String.IsNullOrEmpty(MailBoxAuditLog.m_strClientProcessName))
                                            {
                                                ttdata.ToolUsed = "null";
                                            }
                                            else
                                                ttdata.ToolUsed = MailBoxAuditLog.m_strClientProcessName;
                                        }
                                    }

                                        string tempS = "Action Performed on : " + ttdata.ActionPerformedOn + "      Action Performed by : " + ttdata.ActionPerformedBy + "      Operation : " + ttdata.Operation + "      Time of action : " + ttdata.When + "\r\n";
                                    string whatfind = ReplaceWhatColumn(ttdata.Operation, ttdata.FolderPath, ttdata.ItemSubject, ttdata.LogonType, ttdata.DomainName, tempS,ttdata.DestFolderPath,ttdata.SourceItemSubject,ttdata.From,ttdata.ToolUsed);
        
                                    ttdata.What = whatfind;

                                    if (previousTimeString == ttdata.When)
                                    {
                                        ttdata.SkipRecord = true;
                                    }
                                    ldata.Add(ttdata);
                                    dataFound = true;
                                }
                            }

                        }

                    }
                }
                    
                 GC.Collect();


                if (dataFound)
                {
                    string strTimeProcessed = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);                 
                    m_errorAndLog.WriteLogToRegistryMBA("MBAChanges", m_sourceDomainInfo.DomainName, "MBAChanges", strTimeProcessed);
                }
                
            }
            catch (Exception exc)
            {
                m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "MailboxAccessAudit", DateTime.Now, exc.Message, exc.StackTrace);

                if (exc.InnerException != null)
                    m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "MailboxAccessAudit", DateTime.Now,  exc.InnerException.Message.ToString()  + m_sourceDomainInfo.DomainName, Convert.ToString(exc.InnerException.StackTrace));
                e.Success = false;
                e.ErrorString = exc.Message;
                ExchangeAuditCompleteMBA(m_sourceDomainInfo, e);
                return;
            }
            e.Success = true;
            e.AuditDataListMBA = ldata;
            ExchangeAuditCompleteMBA(m_sourceDomainInfo, e);
        }




        public class CSqlLiteHandlerResolveUserId
        {
            private System.Data.SQLite.SQLiteConnection m_objSQLite;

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
                string TempPath = Application.ExecutablePath;
                int Index = TempPath.LastIndexOf(Path.DirectorySeparatorChar);
                TempPath = TempPath.Substring(0, Index);

                if (TempPath[TempPath.Length - 1] != '\\')
                {
                    TempPath = TempPath + "\\";
                }

                TempPath = TempPath + "ProcessedDb" + @"\";

                if (Directory.Exists(TempPath) == false)
                {
                    Directory.CreateDirectory(TempPath);
                }

                TempPath = TempPath + strTanentId;


                if (File.Exists(TempPath))
                {
                    m_objSQLite = new System.Data.SQLite.SQLiteConnection("Data Source=" + "\"" + TempPath + "\"" + ";Version=3;");
                }
                else
                {
                    m_objSQLite = new SQLiteConnection("Data Source=" + "\"" + TempPath + "\"" + ";Version=3;New = true");
                }



                try
                {
                    m_objSQLite.Open();
                }
                catch (Exception)
                {
                }


                try
                {
                    if (m_objSQLite != null)
                    {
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
                        System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand("CREATE TABLE IF NOT EXISTS 'USER_INFO' ( " +
                            " SID_INFO TEXT " +
                                " , USR_P_NAME TEXT " +
                               " " +
                            " ) ", m_objSQLite);
                        command.ExecuteNonQuery();


                        command.CommandText = "CREATE INDEX IF NOT EXISTS USER_INFO_SID_INFO_idx ON USER_INFO (" + "SID_INFO" + ");";

                        command.ExecuteNonQuery();


                    }
                }
                catch (Exception)
                {
                }

            }

            public string GetResolvedSid(string strcontentId)
            {
                string strRetVal = strcontentId;

                try
                {
                    if (m_objSQLite != null)
                    {

                        System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand("select USR_P_NAME from USER_INFO where SID_INFO = @strcontentId LIMIT 1", m_objSQLite);
                        command.Parameters.AddWithValue("@strcontentId", strcontentId);

                        System.Data.SQLite.SQLiteDataReader sqlReader = command.ExecuteReader();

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

                return strRetVal;
            }

            public void InsertRecord(string strSID_INFO, string strUSR_P_NAME)
            {
                try
                {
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
            
            public string GetLogonType(string str)
            {
                string st = str;
                if (str == "0")
                    return "Owner";
                else if (str == "1")
                    return "Admin";
                else if (str == "2")
                    return "Delegated";
                else if (str == "6")
                    return "DelegatedAdmin";
                return st;
            }

        }
    }
}
