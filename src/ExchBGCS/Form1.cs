using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ExchMailAuditCS;
using System.Threading;
using System.ComponentModel;
using System.Reflection;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Security;
using System.Data.SqlClient;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System.Net;
using System.Linq;
using System.Globalization;

namespace ExchBGCS
{
    public partial class Form1 : Form
    {
        #region Initialisation Methods

        public Form1()
        {
            InitializeComponent();
            m_ErrorAndLog = new ErrorAndLog(System.DateTime.Now, true);

            m_nMaxThreadCount = RegistryUtility.GetMaxThreadCount(m_ErrorAndLog);
            m_nAuditInterval = RegistryUtility.GetWaitInterval(m_ErrorAndLog);
            m_strAllDomainsList = RegistryUtility.GetDomainList(m_ErrorAndLog);

            m_nAuditIntervalMBA = RegistryUtility.GetWaitInterval(m_ErrorAndLog);
            m_nMaxThreadCountMBA = RegistryUtility.GetMaxThreadCount(m_ErrorAndLog);
            m_strAllDomainsListMBAudit = RegistryUtility.GetDomainList(m_ErrorAndLog);

            bgWorkerMBAPrepareAudit.RunWorkerAsync();
            bgWorkerMBAAudit.RunWorkerAsync();
            bgWorkerSqlDataFillerMBA.RunWorkerAsync();

            m_DomainsWaitingQueue = new WaitingQueue<SourceDomainInfo>();
            m_DomainsUnderProcessingQueue = new List<string>();

            bgWorkerPrepareAudit.RunWorkerAsync();
            bgWorkerAuditO365.RunWorkerAsync();
            bgWorkerSqlDataFiller.RunWorkerAsync();
            bgWorkerMBUpdater.RunWorkerAsync();
        }
        #endregion

        #region Declarations

        /// <summary>
        ///  For system based for Logging
        /// </summary>
        ErrorAndLog m_ErrorAndLog { get; set; }

        /// <summary>
        /// For Audit Interval
        /// </summary>
        private int m_nAuditInterval { get; set; }

        /// <summary>
        /// For Store the Max Thread Count
        /// </summary>
        private int m_nMaxThreadCount { get; set; }

        /// <summary>
        /// For store Current Thread Running Count
        /// </summary>
        private int m_nCurrentThreadRunningCount { get; set; }

        /// <summary>
        /// Used to store Last Audit Run Time
        /// </summary>
        private DateTime m_dtLastRunTime { get; set; }

        /// <summary>
        /// For Store Waiting Domain Waiting For Audit
        /// </summary>
        private WaitingQueue<SourceDomainInfo> m_DomainsWaitingQueue { get; set; }

        /// <summary>
        /// For store Domains Under Processing
        /// </summary>
        private List<string> m_DomainsUnderProcessingQueue { get; set; }

        /// <summary>
        /// list of All Domains For which Audit Setting is available in registry
        /// </summary>
        private List<string> m_strAllDomainsList { get; set; }

        /// <summary>
        /// For store Current Thread Running Count
        /// </summary>
        private int m_nCurrentThreadRunningCountMBA { get; set; }

        /// <summary>
        /// Used to store Last Audit Run Time
        /// </summary>
        private DateTime m_dtLastRunTimeMBA { get; set; }

        /// <summary>
        /// For Audit Interval MBA
        /// </summary>
        private int m_nAuditIntervalMBA { get; set; }

        /// <summary>
        /// For Store the Max Thread Count
        /// </summary>
        private int m_nMaxThreadCountMBA { get; set; }

        /// <summary>
        /// list of All Domains For which Audit Setting is available in registry
        /// </summary>
        private List<string> m_strAllDomainsListMBAudit { get; set; }

        #endregion

        #region Methods

        private void ExchangeAuditCompleteMBA(object sender, ExchangeAuditFinishEventArgsMBA e)
        {
            SourceDomainInfo objSourceDomainInfo;
            if (e.Success)
            {
                objSourceDomainInfo = sender as SourceDomainInfo;
                List<AuditO365Result> objAuditDataMBA = e.AuditDataListMBA;


                RegistryUtility.SetStartAndEndDateMBA(objSourceDomainInfo.DomainName, objSourceDomainInfo.StartDate, objSourceDomainInfo.EndDate, m_ErrorAndLog);

                AuditFinishData objAuditFinishData = new AuditFinishData { AuditData = objAuditDataMBA, SourceDomainInfo = objSourceDomainInfo };

                bgWorkerMBAAudit_ProgressChanged(objAuditFinishData);
            }
            if (m_nCurrentThreadRunningCountMBA > 0)
                m_nCurrentThreadRunningCountMBA--;
        }

        private void bgWorkerMBAAudit_ProgressChanged(AuditFinishData objAuditFinishDataMBA)
        {
            if (objAuditFinishDataMBA.AuditData.Count == 0)
                return;

            Thread.Sleep(1000);
            string strFileName = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_ffff");
            string strCommonPath = objAuditFinishDataMBA.SourceDomainInfo.DomainName + "(Exchange Online)\\DT_INST_FAILD_MBA";

            string strPath = Assembly.GetEntryAssembly().Location;
            if (!strPath.EndsWith("\\"))
                strPath = strPath + "\\";

            string strAppPath = Directory.GetParent(strPath).Parent.FullName;
            strCommonPath = (strAppPath + "\\" + strCommonPath).Replace('\\', System.IO.Path.DirectorySeparatorChar);

            if (!Directory.Exists(strCommonPath))
            {
                Directory.CreateDirectory(strCommonPath);
            }

            objAuditFinishDataMBA.SourceDomainInfo.BackupDumpFilePath = (strCommonPath + "\\" + strFileName + ".xml").Replace('\\', System.IO.Path.DirectorySeparatorChar);

            try
            {
                using (SqlUtility objSqlUtility = new SqlUtility())
                {
                    objSqlUtility.AddDataToXMLFileMBA(objAuditFinishDataMBA, m_ErrorAndLog);
                }
            }

            catch (Exception ex)
            {
                m_ErrorAndLog.WriteLog(LogType.Error, "Form1", "bgWorkerMBAAudit_ProgressChanged", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }

        private void bgWorkerSqlDataFillerMBA_DoWork(object sender, DoWorkEventArgs e)
        {

            while (true)
            {
                try
                {

                    /// Getting All Domain List
                    List<string> objDomainsList = RegistryUtility.GetDomainList(m_ErrorAndLog);

                    foreach (string strDomainName in objDomainsList)
                    {
                        string strPath = Assembly.GetEntryAssembly().Location;
                        if (!strPath.EndsWith("\\"))
                            strPath = strPath + "\\";

                        string strAppPath = Directory.GetParent(strPath).Parent.FullName;
                        string strCommonPath = strDomainName + "(Exchange Online)\\DT_INST_FAILD_MBA\\";
                        string strFinalPath = (strAppPath + "\\" + strCommonPath).Replace('\\', System.IO.Path.DirectorySeparatorChar);

                        /// Check For Exhchange Installation Failed Folder
                        if (Directory.Exists(strFinalPath))
                        {
                            /// Getting All Xml Dump Files
                            string[] strFilesName = Directory.GetFiles(strFinalPath, "*.xml");
                            foreach (string strDumpFile in strFilesName)
                            {
                                string strErrorMessage = string.Empty;

                                using (SourceDomainInfo objSourceDomainInfo = RegistryUtility.GetSourceDomainInfo(strDomainName, m_ErrorAndLog, ref strErrorMessage))
                                {
                                    if (string.IsNullOrEmpty(objSourceDomainInfo.BackupDumpFilePath))
                                        objSourceDomainInfo.BackupDumpFilePath = strDumpFile;

                                    SqlConnectionStringBuilder SCSB = new SqlConnectionStringBuilder(objSourceDomainInfo.SqlConnectionString);
                                    string strMasterConnectionString = Common.GetMasterConnectionString(SCSB.DataSource, SCSB.UserID, SCSB.Password);
                                    string strSqlErrorMessage = string.Empty;

                                    /// Checking Sql Connection
                                    if (SqlUtility.ValidateSqlConnection(strMasterConnectionString, ref strSqlErrorMessage))
                                    {
                                        using (SqlUtility objSqlUtility = new SqlUtility())
                                        {
                                            ///Checking For Sql Database
                                            if (!SqlUtility.CheckDatabaseExists(strMasterConnectionString, SCSB.InitialCatalog, m_ErrorAndLog))
                                            {
                                                objSqlUtility.CreateDb(strMasterConnectionString, SCSB.InitialCatalog, objSourceDomainInfo.DomainName, m_ErrorAndLog);
                                            }

                                            objSqlUtility.WriteXmlToSqlMBA(objSourceDomainInfo, m_ErrorAndLog);
                                        }
                                    }
                                    SCSB = null;
                                }
                                GC.Collect();
                            }
                        }
                    }
                }
                catch (Exception objExp)
                {
                    m_ErrorAndLog.WriteLog(LogType.Error, "Form1", "bgWorkerSqlDataFillerMBA_DoWork", DateTime.Now, objExp.Message, objExp.StackTrace);
                }
                GC.Collect();
                Thread.Sleep(10000);
            }
        }

        private void bgWorkerPrepareAudit_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                m_strAllDomainsList = RegistryUtility.GetDomainList(m_ErrorAndLog);

                foreach (string strDomain in m_strAllDomainsList)
                {
                    SourceDomainInfo objSourceDomainInfo = null;

                    if (m_DomainsWaitingQueue.Count > 0)
                        objSourceDomainInfo = m_DomainsWaitingQueue.Find(item => item.DomainName == strDomain);

                    if (objSourceDomainInfo == null)
                    {
                        string strErrorMessage = string.Empty;
                        objSourceDomainInfo = RegistryUtility.GetSourceDomainInfo(strDomain, m_ErrorAndLog, ref strErrorMessage);
                        if (!objSourceDomainInfo.LicenseExists)
                        {
                            string strLogString = string.Empty;
                            if (string.IsNullOrEmpty(strErrorMessage))
                                strLogString = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + " \r\nReason : License expired or no license found. Please contact sales@vendor.example";
                            else
                                strLogString = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + " \r\nReason : " + strErrorMessage;

                            m_ErrorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM", strLogString);
                        }
                        else if (objSourceDomainInfo.LicenseExists && !string.IsNullOrEmpty(objSourceDomainInfo.ClientID) && !string.IsNullOrEmpty(objSourceDomainInfo.SecretKey))
                        {
                            string strPath = Assembly.GetEntryAssembly().Location;
                            if (!strPath.EndsWith("\\"))
                                strPath = strPath + "\\";
                            if (Directory.Exists((Directory.GetParent(strPath).Parent.FullName + "\\" + strDomain + "(Exchange Online)").Replace('\\', System.IO.Path.DirectorySeparatorChar)))
                            {
                                /// lock Under processing queue for thread safety
                                lock (m_DomainsUnderProcessingQueue)
                                {
                                    /// check for domain is already present in queue or not
                                    if (m_DomainsUnderProcessingQueue.Count > 0)
                                    {
                                        if (!m_DomainsUnderProcessingQueue.Contains(strDomain))
                                            /// lock waiting queue for thread safety
                                            lock (m_DomainsWaitingQueue)
                                            {
                                                /// enqueue new domain for domain audit
                                                m_DomainsWaitingQueue.Enqueue(objSourceDomainInfo);
                                            }
                                    }
                                    else
                                        /// lock waiting queue for thread safety
                                        lock (m_DomainsWaitingQueue)
                                        {
                                            /// enqueue new domain for domain audit
                                            m_DomainsWaitingQueue.Enqueue(objSourceDomainInfo);
                                        }
                                }
                            }
                        }
                    }
                }
                /// Thread Sleep for 30 seconds
                Thread.Sleep(30000);
            }
        }

        private void bgWorkerAuditO365_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                DateTime dtDateTimeNow = DateTime.Now;
                if (dtDateTimeNow.Subtract(m_dtLastRunTime).TotalMinutes >= m_nAuditInterval)
                {
                    while (m_nCurrentThreadRunningCount < m_nMaxThreadCount && m_DomainsWaitingQueue.Count > 0)
                    {
                        m_dtLastRunTime = dtDateTimeNow;
                        SourceDomainInfo objSourceDomainInfo = null;

                        lock (m_DomainsWaitingQueue)
                        {
                            objSourceDomainInfo = m_DomainsWaitingQueue.Dequeue();
                        }

                        if (objSourceDomainInfo != null)
                        {
                            ExchangeAuditOffice365 objExchangeAuditOffice365 = new ExchangeAuditOffice365(objSourceDomainInfo, new ErrorAndLog(m_dtLastRunTime, true));
                            objExchangeAuditOffice365.SourceDomainInfo.StartDate = RegistryUtility.GetStartDate(objSourceDomainInfo.DomainName, m_ErrorAndLog);
                            objExchangeAuditOffice365.SourceDomainInfo.EndDate = RegistryUtility.GetEndDate(objSourceDomainInfo.DomainName, m_ErrorAndLog);
                            objExchangeAuditOffice365.ExchangeAuditComplete += new ExchangeAuditOffice365.ExchangeAuditCompleteHandler(ExchangeAuditComplete);
                            objExchangeAuditOffice365.ExchangeAuditCompleteMBA += new ExchangeAuditOffice365.ExchangeAuditCompleteHandlerMBA(ExchangeAuditCompleteMBA);

                            lock (m_DomainsUnderProcessingQueue)
                            {
                                m_DomainsUnderProcessingQueue.Add(objSourceDomainInfo.DomainName);
                            }

                            Thread objThread = new Thread(new ThreadStart(objExchangeAuditOffice365.AuditExchangeOffice365));
                            m_nCurrentThreadRunningCount++;
                            objThread.Start();
                        }
                        objSourceDomainInfo = null;
                    }
                    GC.Collect();
                }
                m_nMaxThreadCount = RegistryUtility.GetMaxThreadCount(m_ErrorAndLog);
                m_nAuditInterval = RegistryUtility.GetWaitInterval(m_ErrorAndLog);

                Thread.Sleep(5000);
            }
        }

        private void ExchangeAuditComplete(object sender, ExchangeAuditFinishEventArgs e)
        {
            string strDomainName = (sender as SourceDomainInfo).DomainName;
            try
            {
                if (e.Success)
                {
                    SourceDomainInfo objSourceDomainInfo = sender as SourceDomainInfo;
                    m_ErrorAndLog.WriteErrorLogs(objSourceDomainInfo.DomainName, "Success message encountered in Exchange Audit Complete Event.");
                    List<AuditO365Result> objAuditData = e.AuditDataList;

                    // Set audit start and end date to registry
                    RegistryUtility.SetStartAndEndDate(objSourceDomainInfo.DomainName, objSourceDomainInfo.StartDate, objSourceDomainInfo.EndDate, m_ErrorAndLog);

                    bgWorkerAuditO365_ProgressChanged(new AuditFinishData { AuditData = objAuditData, SourceDomainInfo = objSourceDomainInfo });
                    objAuditData = null;
                    objSourceDomainInfo = null;
                }
                else
                {
                    SourceDomainInfo objSourceDomainInfo = sender as SourceDomainInfo;
                    if (e.ErrorString != null)
                    {
                        m_ErrorAndLog.WriteErrorLogs(objSourceDomainInfo.DomainName, "Exception encountered in Exchange Audit Complete Event: " + e.ErrorString);
                    }
                }
                sender = null;
                e = null;
                GC.Collect();
                if (m_nCurrentThreadRunningCount > 0)
                    m_nCurrentThreadRunningCount--;
            }
            catch (Exception objExp)
            {
                m_ErrorAndLog.WriteLog(LogType.Error, "Form1", "bgWorkerAuditO365_ProgressChanged", DateTime.Now, objExp.Message, objExp.StackTrace);
            }

            lock (m_DomainsUnderProcessingQueue)
            {
                m_DomainsUnderProcessingQueue.Remove(strDomainName);
            }
        }

        private void bgWorkerAuditO365_ProgressChanged(AuditFinishData objAuditFinishData)
        {
            if (objAuditFinishData.AuditData.Count == 0)
                return;

            Thread.Sleep(1000);
            string strFileName = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_ffff");
            string strCommonPath = objAuditFinishData.SourceDomainInfo.DomainName + "(Exchange Online)\\DT_INST_FAILD";

            string strPath = Assembly.GetEntryAssembly().Location;
            if (!strPath.EndsWith("\\"))
                strPath = strPath + "\\";

            string strAppPath = Directory.GetParent(strPath).Parent.FullName;
            strCommonPath = (strAppPath + "\\" + strCommonPath).Replace('\\', System.IO.Path.DirectorySeparatorChar);

            if (!Directory.Exists(strCommonPath))
            {
                Directory.CreateDirectory(strCommonPath);
            }

            objAuditFinishData.SourceDomainInfo.BackupDumpFilePath = (strCommonPath + "\\" + strFileName + ".xml").Replace('\\', System.IO.Path.DirectorySeparatorChar);

            try
            {
                using (SqlUtility objSqlUtility = new SqlUtility())
                {
                    objSqlUtility.AddDataToXMLFile(objAuditFinishData, m_ErrorAndLog);
                }
            }

            catch (Exception ex)
            {
                m_ErrorAndLog.WriteLog(LogType.Error, "Form1", "bgWorkerAuditO365_ProgressChanged", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }

        private void bgWorkerSqlDataFiller_DoWork(object sender, DoWorkEventArgs e)
        {

            while (true)
            {
                try
                {

                    /// Getting All Domain List
                    List<string> objDomainsList = RegistryUtility.GetDomainList(m_ErrorAndLog);

                    foreach (string strDomainName in objDomainsList)
                    {
                        string strPath = Assembly.GetEntryAssembly().Location;
                        if (!strPath.EndsWith("\\"))
                            strPath = strPath + "\\";

                        string strAppPath = Directory.GetParent(strPath).Parent.FullName;
                        string strCommonPath = strDomainName + "(Exchange Online)\\DT_INST_FAILD\\";
                        string strFinalPath = (strAppPath + "\\" + strCommonPath).Replace('\\', System.IO.Path.DirectorySeparatorChar);

                        /// Check For Exhchange Installation Failed Folder
                        if (Directory.Exists(strFinalPath))
                        {
                            /// Getting All Xml Dump Files
                            string[] strFilesName = Directory.GetFiles(strFinalPath, "*.xml");
                            foreach (string strDumpFile in strFilesName)
                            {
                                string strErrorMessage = string.Empty;

                                using (SourceDomainInfo objSourceDomainInfo = RegistryUtility.GetSourceDomainInfo(strDomainName, m_ErrorAndLog, ref strErrorMessage))
                                {

                                    if (string.IsNullOrEmpty(objSourceDomainInfo.BackupDumpFilePath))
                                        objSourceDomainInfo.BackupDumpFilePath = strDumpFile;

                                    SqlConnectionStringBuilder SCSB = new SqlConnectionStringBuilder(objSourceDomainInfo.SqlConnectionString);
                                    string strMasterConnectionString = Common.GetMasterConnectionString(SCSB.DataSource, SCSB.UserID, SCSB.Password);
                                    string strSqlErrorMessage = string.Empty;

                                    /// Checking Sql Connection
                                    if (SqlUtility.ValidateSqlConnection(strMasterConnectionString, ref strSqlErrorMessage))
                                    {
                                        using (SqlUtility objSqlUtility = new SqlUtility())
                                        {
                                            ///Checking For Sql Database
                                            if (!SqlUtility.CheckDatabaseExists(strMasterConnectionString, SCSB.InitialCatalog, m_ErrorAndLog))
                                            {
                                                objSqlUtility.CreateDb(strMasterConnectionString, SCSB.InitialCatalog, objSourceDomainInfo.DomainName, m_ErrorAndLog);
                                            }

                                            objSqlUtility.WriteXmlToSql(objSourceDomainInfo, m_ErrorAndLog);
                                        }
                                    }
                                    SCSB = null;
                                }
                                GC.Collect();
                            }
                        }
                    }
                }
                catch (Exception objExp)
                {
                    m_ErrorAndLog.WriteLog(LogType.Error, "Form1", "bgWorkerSqlFiller_DoWork", DateTime.Now, objExp.Message, objExp.StackTrace);
                }
                GC.Collect();
                Thread.Sleep(10000);
            }
        }

        private void bgWorkerMBUpdater_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                try
                {
                    Thread.Sleep(60000);
                    m_strAllDomainsList = RegistryUtility.GetDomainList(m_ErrorAndLog);

                    foreach (string strDomain in m_strAllDomainsList)
                    {
                        SourceDomainInfo objSourceDomainInfo = null;
                        string strErrorMessage = string.Empty;

                        objSourceDomainInfo = RegistryUtility.GetSourceDomainInfo(strDomain, m_ErrorAndLog, ref strErrorMessage);

                        if (!string.IsNullOrEmpty(objSourceDomainInfo.ClientID))
                        {
                            DateTime dtLastUpdateDateTime;
                            string strLastUpdateDateTime = RegistryUtility.GetMbUpdateTime(objSourceDomainInfo.DomainName, m_ErrorAndLog);
                            DateTime.TryParse(strLastUpdateDateTime, out dtLastUpdateDateTime);

                            if ((DateTime.Now - dtLastUpdateDateTime).TotalHours > 12 || string.IsNullOrEmpty(strLastUpdateDateTime))
                            {
                                string strPath = Assembly.GetEntryAssembly().Location;

                                if (!strPath.EndsWith("\\"))
                                    strPath = strPath + "\\";

                                if (Directory.Exists((Directory.GetParent(strPath).Parent.FullName + "\\" + strDomain + "(Exchange Online)").Replace('\\', System.IO.Path.DirectorySeparatorChar)))
                                {
                                    /// Get No. Of MB
                                    long mailboxCount = 0;
                                    try
                                    {
                                        /// In case of All Mailboxes
                                        if (objSourceDomainInfo.MailboxesToAuditSelectionRule == MailboxesToAuditSelectionRule.All)
                                        {
                                            mailboxCount = ValidateCredentials(objSourceDomainInfo.ClientID, objSourceDomainInfo.SecretKey, objSourceDomainInfo.Modern_DomainName, m_ErrorAndLog);
                                            RegistryUtility.SetMailboxCount(objSourceDomainInfo.DomainName, mailboxCount.ToString(), m_ErrorAndLog);
                                        }
                                        /// In case of All Mailboxes but Excluding
                                        else if (objSourceDomainInfo.MailboxesToAuditSelectionRule == MailboxesToAuditSelectionRule.AllButExcludingSelected)
                                        {                                            
                                            mailboxCount = ValidateCredentials(objSourceDomainInfo.ClientID, objSourceDomainInfo.SecretKey, objSourceDomainInfo.Modern_DomainName, m_ErrorAndLog);
                                            
                                            mailboxCount = mailboxCount - objSourceDomainInfo.MailboxesToAudit.Count + 1;
                                            RegistryUtility.SetMailboxCount(objSourceDomainInfo.DomainName, mailboxCount.ToString(), m_ErrorAndLog);
                                        }
                                        RegistryUtility.SetMbUpdateTime(objSourceDomainInfo.DomainName, DateTime.Now.ToString(), m_ErrorAndLog);
                                    }
                                    catch
                                    {
                                        //Do Nothing
                                    }
                                }
                            }
                        }
                    }
                }
                catch(Exception objExp)
                {
                    m_ErrorAndLog.WriteLog(LogType.Error, "Form1", "bgWorkerMBUpdater_DoWork", DateTime.Now, objExp.Message, objExp.StackTrace);
                }
            }
        }
        
        private long ValidateCredentials(string userName, string password, string strModdomain, ErrorAndLog errorAndLog)
        {
            long result = 0;
            try
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

                string LoginUsr = userName + "@" + strModdomain;
                AuthenticationContext authContext = new AuthenticationContext("https://login.windows.net/" + strModdomain);
                ClientCredential clientCredential = new ClientCredential(userName, password);
                var authenticationResultTask = authContext.AcquireTokenAsync("https://outlook.office365.com", clientCredential);

                if (authenticationResultTask == null)
                    return 0;

                string token = authenticationResultTask.Result.AccessToken;
                token = "Bearer " + token;


                SecureString securePassword = new SecureString();

                //Adding username and password to secure string
                foreach (char ch in token)
                {
                    securePassword.AppendChar(ch);
                }

                PSCredential creds = new PSCredential(LoginUsr, securePassword);

                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri(Common.DefaultO365EndPointUri + "&BasicAuthToOAuthConversion=true"), Common.DefaultO365SchemaUri, creds);
                connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;

                connectionInfo.MaximumConnectionRedirectionCount = 40;


                // open new runspace with above creds
                using (Runspace runSpace = RunspaceFactory.CreateRunspace(connectionInfo))
                {
                    runSpace.Open();
                    using (Pipeline cmd = runSpace.CreatePipeline())
                    {
                        string[] strSelectFields = { "identity" };

                        /// Getting All Mailboxes
                        Command getMailbox = new Command("Get-Mailbox");
                        getMailbox.Parameters.Add("ResultSize", "unlimited");

                        /// Selecting only entry ID
                        Command selectObject = new Command("Select-Object");
                        selectObject.Parameters.Add("Property", strSelectFields);

                        cmd.Commands.Add(getMailbox);
                        cmd.Commands.Add(selectObject);

                        result = cmd.Invoke().Count; 
                        // Clear the reference to the pipelines
                        cmd.Stop();
                    }
                    // Clear reference to the runspace
                    runSpace.Close();
                }

                /// Garbage Collector
                GC.Collect();
                return result;
            }
            catch (Exception ex)
            {
                errorAndLog.Success = false;
                errorAndLog.ErrorString = ex.Message;
                errorAndLog.WriteLog(LogType.Error, "Form1", "ValidateCredentials", DateTime.Now, ex.Message, ex.StackTrace);
                if (ex.InnerException != null)
                    errorAndLog.WriteLog(LogType.Error, "Form1", "ValidateCredentials", DateTime.Now, ex.InnerException.Message, ex.InnerException.StackTrace);
                throw new Exception(ex.Message);
            }
        }
        #endregion
    }
}
