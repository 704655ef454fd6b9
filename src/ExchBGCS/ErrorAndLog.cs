/*
 * Records diagnostics three ways. WriteLog appends XML entries to a log file under ProgramData and
 * echoes them to the console. The registry writers store a message under a per-domain key below
 * Common.RegistryDefaultExchDomainsList, and WriteErrorLogs appends text blocks to a per-domain
 * folder. The log file name is fixed at construction, so each instance writes to one file, and
 * WriteLog checks the folder's total size first. Every writer swallows its own exceptions, and
 * WriteLog clears Success and ErrorString afterwards.
 */
using System;
using System.Linq;
using System.Xml;
using System.IO;
using System.Web;
using System.Globalization;
using Microsoft.Win32;
using System.Security.AccessControl;
namespace ExchBGCS
{
    public class ErrorAndLog
    {
        #region Constructor
        /// <summary>
        /// The log file name comes from logTime, so a time of 14:05:09 ends in "_140509.log", and
        /// two instances given the same second share one file. logErrors only controls file output.
        /// If creating the folder fails, the constructor throws.
        /// </summary>
        public ErrorAndLog(DateTime logTime, bool logErrors)
        {
            DefaultLoggerPath = Environment.ExpandEnvironmentVariables("%programdata%").TrimEnd(new char[] { '\\' }) + "\\SysazoAuditSuite\\ErrorLog\\";
            if (!Directory.Exists(DefaultLoggerPath))
            {
                Directory.CreateDirectory(DefaultLoggerPath);
            }
            CurrentLogFilePath = (DefaultLoggerPath + logTime.ToString("yyyyMMdd_HHmmss") + ".log");
            LogError = logErrors;
            Success = true;
        }
        #endregion

        #region Public Properties
        public bool Success { get; set; }
        public string ErrorString { get; set; }
        public bool LogError { get; set; }
        public string CurrentLogFilePath { get; private set; }
        
        private string DefaultLoggerPath { get; set; }
        /// <summary>
        /// Returns null rather than an empty string. Setting it moves the folder used by the size
        /// check, but not CurrentLogFilePath.
        /// </summary>
        public string LoggerPath
        {
            get
            {
                if (string.IsNullOrEmpty(DefaultLoggerPath))
                {
                    return null;
                }
                else
                {
                    return DefaultLoggerPath;
                }
            }
            set
            {
                this.DefaultLoggerPath = value;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Once the files in the log folder total 50 MiB (52,428,800 bytes) or more, all of them
        /// are deleted, including the current log, so WriteLog starts a new document. A locked file
        /// makes File.Delete throw, and WriteLog's catch then drops that whole entry, console echo
        /// included.
        /// </summary>
        private void MonitorAndDeleteJunkLogs()
        {
            if (Directory.Exists(DefaultLoggerPath))
            {
                string[] logfilesArray = Directory.GetFiles(DefaultLoggerPath, "*.*");
                long totalFilesSize = 0;
                foreach (var item in logfilesArray)
                {
                    var fi = new FileInfo(item);
                    totalFilesSize += fi.Length;
                }
                if (totalFilesSize >= (50 * 1024 * 1024))
                {
                    foreach (var item in logfilesArray)
                    {
                        File.Delete(item);
                    }
                }
            }
        }
        #endregion

        #region Public Methods
        
        public void ResetError()
        {
            ErrorString = string.Empty;
            Success = true;
        }

        /// <summary>
        /// Loads the existing log or starts a new one, appends a timestamped element holding a
        /// Location and an ErrorOrMsg element, adds a StackTrace element for errors, and rewrites
        /// the whole file. ResetError runs in every case.
        /// </summary>
        public void WriteLog(LogType logType, string className, string methodName, DateTime timeOfLog, string errorString, string stackTrace)
        {
            try
            {
                if (LogError)
                {
                    MonitorAndDeleteJunkLogs();
                    XmlDocument xDoc = new XmlDocument();
                    XmlNode baseNode = null;
                    if (File.Exists(CurrentLogFilePath))
                    {
                        xDoc.Load(CurrentLogFilePath);
                        baseNode = xDoc.DocumentElement;
                    }
                    else
                    {
                        // The root is named after the type of the first entry, so error entries
                        // added later go under an Info root if the file began with an info entry.
                        baseNode = xDoc.CreateElement(logType.ToString());
                        xDoc.AppendChild(baseNode);
                    }
                    string nodeName = (logType == LogType.Error) ? "Error_" : "Info_";
                    nodeName += timeOfLog.ToString("MM_dd_yyyy_hh_mm_ss_tt");
                    XmlNode logTypeNode = xDoc.CreateElement(nodeName);
                    baseNode.AppendChild(logTypeNode);

                    XmlNode locationNode = xDoc.CreateElement("Location");
                    XmlAttribute fromAttr = xDoc.CreateAttribute("From");
                    fromAttr.Value = className;
                    locationNode.Attributes.Append(fromAttr);
                    locationNode.InnerText = methodName;
                    logTypeNode.AppendChild(locationNode);

                    XmlNode messageOrErrorNode = xDoc.CreateElement("ErrorOrMsg");
                    XmlAttribute typeAttr = xDoc.CreateAttribute("Type");
                    typeAttr.Value = (logType == LogType.Error) ? "Error" : "Info";
                    messageOrErrorNode.InnerText = errorString;
                    messageOrErrorNode.Attributes.Append(typeAttr);
                    logTypeNode.AppendChild(messageOrErrorNode);

                    if (logType == LogType.Error)
                    {
                        XmlNode stackTraceNode = xDoc.CreateElement("StackTrace");
                        // HTML-encoded text is escaped again by the XML writer, so reading it back
                        // yields the encoded form.
                        stackTraceNode.InnerText = HttpUtility.HtmlEncode(stackTrace);
                        logTypeNode.AppendChild(stackTraceNode);
                    }

                    xDoc.Save(CurrentLogFilePath);
                }

                Console.WriteLine(logType.ToString() + ":\tAt: " + timeOfLog.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) + "\tClass: " + className + "\tMethod: " + methodName + "\tErrorMessage: " + errorString);
            }
            catch 
            { }

            ResetError();
        }

        /// <summary>
        /// The key must already exist; otherwise OpenSubKey returns null, the exception is
        /// swallowed and nothing is written. WriteLogToRegistryMBA creates the key instead.
        /// </summary>
        public void WriteLogToRegistry(string operationType, string domainName, string valueName, string message)
        {
            try
            {
                string path = Common.RegistryDefaultExchDomainsList + @"\" + domainName + @"\" + operationType;

                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {                    
                    registryKey.SetValue(valueName, message);
                    registryKey.Close();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// The folder is found two parent steps up from Common.ExecutionPath, using the domain name
        /// made file-safe by AlterUrlToFileName; nothing is written unless that folder already
        /// exists.
        /// </summary>
        public void WriteErrorLogs(string strDomain, string strLog)
        {
            try
            {
                string executionPath = Common.ExecutionPath;
                executionPath = executionPath.EndsWith(@"\") ? executionPath : (executionPath + @"\");
                string path = Directory.GetParent(executionPath).Parent.FullName + @"\" + Common.AlterUrlToFileName(strDomain) + @"(Exchange Online)" + @"\" + @"ExchangeOnlineErrorLogs";
                if (Directory.Exists(path))
                {
                    path += @"\CollectionActivityLogs.txt";
                    string strData = "-------------------------------Error------------------------\n";
                    strData += strLog;
                    strData += "\n-----------------------------Error-----------------------------\n\n";
                    File.AppendAllText(path,strData);
                }
            }
            catch (Exception)
            {
            }
            catch { }
        }

        /// <summary>
        /// When the key is missing, it creates the whole path under HKLM and writes the value
        /// there.
        /// </summary>
        public void WriteLogToRegistryMBA(string operationType, string domainName, string valueName, string message)
        {
            try
            {
                string path = Common.RegistryDefaultExchDomainsList + @"\" + domainName + @"\" + operationType;
               
                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {
                    if (registryKey == null)
                    {
                        using (RegistryKey subRegistryKey = Registry.LocalMachine.CreateSubKey(path,RegistryKeyPermissionCheck.ReadWriteSubTree))
                        {
                            subRegistryKey.SetValue(valueName, message);
                            subRegistryKey.Close();
                        }
                    }
                    else
                    {
                        registryKey.SetValue(valueName, message);
                        registryKey.Close();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
