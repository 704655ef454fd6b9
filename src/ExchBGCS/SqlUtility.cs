using System;
using System.Net.Mail;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;

namespace ExchBGCS
{
    /// <summary>
    /// The only state an instance holds is the pair of "previous record" properties used by
    /// InsertDataToSql. Every connection, command and adapter is created and disposed inside the
    /// method that uses it, and Dispose has an empty body, so the finalizer that calls it does no
    /// work.
    /// </summary>
    public class SqlUtility : IDisposable
    {
        public SqlUtility()
        { }

        ~SqlUtility()
        {
            Dispose();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Holds the final What text of the last row written by InsertDataToSql on this instance.
        /// Together with OldObjectPath it lets an identical record that follows directly be
        /// skipped. It starts as null and What is never null at the comparison, so the first record
        /// cannot match.
        /// </summary>
        private string OldWhatValue { get; set; }
        /// <summary>
        /// Holds the object path of that same last row, after its apostrophes were replaced with
        /// backquotes, so it is compared in the same form as the current record's path.
        /// </summary>
        private string OldObjectPath { get; set; }
        /// <summary>
        /// Tests a connection string by opening and closing one connection. It returns true on
        /// success. On failure it returns false and sets errorMessage to the exception text, and it
        /// leaves errorMessage unchanged on success, so callers pass an empty string and check it
        /// afterward. A malformed connection string throws from the SqlConnection constructor,
        /// which sits outside the try, so that exception goes to the caller.
        /// </summary>
        public static bool ValidateSqlConnection(string connectionString, ref string errorMessage)
        {
            bool Success = false;
            using (SqlConnection conn = new SqlConnection(connectionString))
            {

                try
                {
                    // Opening is the whole test. The connection is closed straight away because no
                    // command is run on it.
                    conn.Open();
                    conn.Close();
                    Success = true;
                }
                catch (Exception ex)
                { errorMessage = ex.Message; }
                conn.Dispose();
            }
            GC.Collect();
            return Success;
        }

        /// <summary>
        /// Runs the same open-and-close test, but writes any failure to the error log instead of
        /// reporting it. The connection is returned closed whether or not the test passed, so the
        /// return value does not show a failure. The caller has to Open it again and owns its
        /// disposal, as FillSqlWithAuditData does in its using block.
        /// </summary>
        public static SqlConnection ValidateSqlConnection(string connectionString, ErrorAndLog errorAndLog)
        {
            SqlConnection conn = new SqlConnection(connectionString);
            try
            {
                conn.Open();
                conn.Close();
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "SqlUtility", "ValidateSqlConnection", DateTime.Now, ex.Message, ex.StackTrace);
            }
            GC.Collect();
            return conn;
        }

        /// <summary>
        /// Every value is bound through AddWithValue, so every parameter goes to the server as a
        /// string. Null becomes an empty string because SqlClient treats a parameter whose value is
        /// null as not supplied, and the statement would then fail.
        /// </summary>
        private static void AddParameter(SqlCommand command, string parameterName, string value)
        {
            command.Parameters.AddWithValue(parameterName, value ?? string.Empty);
        }

        /// <summary>
        /// Wraps a name in square brackets and doubles any closing bracket inside it, so the name
        /// stays one identifier. For example a]b becomes [a]]b], and null becomes []. It is used
        /// where a database name has to appear as an identifier and cannot be passed as a
        /// parameter, as in CREATE DATABASE and ALTER DATABASE.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        private static void AddAuditParameters(SqlCommand command, string domainName, string who, string when, string where, string what
                                , string cmdletName, string operation, string objectClass, string objectPath, string identity, string criticality)
        {
            AddParameter(command, "@LDomain", domainName);
            AddParameter(command, "@LWho", who);
            AddParameter(command, "@LWhen", when);
            AddParameter(command, "@LWhere", where);
            AddParameter(command, "@LWhat", what);
            AddParameter(command, "@LCmdletName", cmdletName);
            AddParameter(command, "@LOperation", operation);
            AddParameter(command, "@LObjectClass", objectClass);
            AddParameter(command, "@LObjectPath", objectPath);
            AddParameter(command, "@LIdentity", identity);
            AddParameter(command, "@Criticality", criticality);
        }

        private static void AddMBAParameters(SqlCommand command, string actionPerformedBy, string actionPerformedOn, string operation, string when
                                , string what, string domainName, string severity, string alertStatus)
        {
            AddParameter(command, "@ActionPerformedBy", actionPerformedBy);
            AddParameter(command, "@ActionPerformedOn", actionPerformedOn);
            AddParameter(command, "@Operation", operation);
            AddParameter(command, "@When", when);
            AddParameter(command, "@What", what);
            AddParameter(command, "@DomainName", domainName);
            AddParameter(command, "@Severity", severity);
            AddParameter(command, "@AlertStatus", alertStatus);
        }

        /// <summary>
        /// Runs two independent steps against the master database, each with its own try, and
        /// returns the result of the first step only. The first step looks up the database id by
        /// name. The second step switches an existing database to the SIMPLE recovery model. If the
        /// first step throws, the result stays false and the caller goes on to create the database.
        /// Errors in either step are logged and not rethrown.
        /// </summary>
        public static bool CheckDatabaseExists(string masterConnectionString, string databaseName, ErrorAndLog errorAndLog)
        {
            bool result = false;

            try
            {
                using (SqlConnection myconn = new SqlConnection(masterConnectionString))
                {
                    string sqlDBID = "SELECT database_id FROM sys.databases WHERE Name  = @databaseName";

                    using (SqlCommand cmd = new SqlCommand(sqlDBID, myconn))
                    {
                        AddParameter(cmd, "@databaseName", databaseName);
                        myconn.Open();

                        // ExecuteScalar returns null when no row matches, meaning the database
                        // does not exist. In that case the id stays 0.
                        object resultObj = cmd.ExecuteScalar();
                        int databaseID = 0;
                        if (resultObj != null)
                        {
                            // The scalar is parsed from its text. If it does not parse, the id
                            // stays 0 and the database is reported as missing.
                            int.TryParse(resultObj.ToString(), out databaseID);
                        }

                        // A positive id means the database exists. For example, a returned id of 7
                        // gives true, and no row gives 0 and false.
                        result = (databaseID > 0);
                        myconn.Close();
                        cmd.Dispose();
                    }
                    myconn.Dispose();
                }

            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "SqlUtility", "CheckDatabaseExists", DateTime.Now, ex.Message, ex.StackTrace);
            }

            try
            {
                using (SqlConnection conn = new SqlConnection(masterConnectionString))
                {
                    // The name is bound as a parameter for databasepropertyex, but ALTER DATABASE
                    // needs an identifier, so the name is quoted instead. When the database does
                    // not exist, databasepropertyex returns NULL, and NULL != 'SIMPLE' is not
                    // true, so the IF skips the ALTER and nothing fails.
                    string sql = "IF ((select  databasepropertyex(@databaseName,'RECOVERY')AS [RECOVERYMODEL]) != 'SIMPLE') ALTER DATABASE " + QuoteIdentifier(databaseName) + " SET RECOVERY SIMPLE WITH NO_WAIT";


                    conn.Open();


                    using (SqlCommand cmd = new SqlCommand(sql, conn))
                    {
                        AddParameter(cmd, "@databaseName", databaseName);
                        cmd.ExecuteNonQuery();
                        conn.Close();
                        cmd.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "SqlUtility", "CheckDatabaseExists", DateTime.Now, ex.Message, ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// Returns true when the batch is empty or when no record threw during its insert. It
        /// returns false when any record failed, when the master connection test failed, or when
        /// anything before the loop threw. Only records that fail inside the loop are saved to the
        /// dump. If the server cannot be reached, nothing is written to the dump here, and the
        /// registry only receives the connection failure message.
        /// </summary>
        public bool FillSqlWithAuditData(AuditFinishData auditData, bool retryFailedData, ErrorAndLog errorAndLog)
        {
            bool successfull = false;
            try
            {
                if (auditData.AuditData.Count == 0)
                { return true; }
                SourceDomainInfo sourceDomainInfo = auditData.SourceDomainInfo;
                string ConnectionString = sourceDomainInfo.SqlConnectionString;
                // The target connection string is parsed so that its server, user id and password
                // can build a connection to the master database, and its InitialCatalog names the
                // database to check or create.
                SqlConnectionStringBuilder conBuilder = new SqlConnectionStringBuilder(ConnectionString);
                string masterConnectionString = Common.GetMasterConnectionString(conBuilder.DataSource, conBuilder.UserID, conBuilder.Password);
                string errorMessage = string.Empty;
                // The server is tested through master first because the target database may not
                // exist yet, and a connection to it would fail before CreateDb had a chance to
                // run.
                if (ValidateSqlConnection(masterConnectionString, ref errorMessage))
                {
                    if (CheckDatabaseExists(masterConnectionString, conBuilder.InitialCatalog, errorAndLog) == false)
                    {
                        CreateDb(masterConnectionString, conBuilder.InitialCatalog, sourceDomainInfo.DomainName, errorAndLog);

                    }
                    // The returned connection is closed, so it is opened again below. The using
                    // block disposes it even when a later step throws.
                    using (SqlConnection sqlConn = ValidateSqlConnection(ConnectionString, errorAndLog))
                    {

                        sqlConn.Open();
                        // The table scripts run on every call. Each one is guarded by IF NOT
                        // EXISTS, so when the objects are already there they make no change.
                        CheckOrCreateTables(sqlConn, errorAndLog);
                        DateTime now = DateTime.Now;
                        // Cleanup runs at most once per 24 hours, measured from the last cleanup
                        // time in the domain info. For example, a last cleanup 23.5 hours ago
                        // skips it, and 24 hours or more runs it. ExecuteCleanUpProcedures stores
                        // the new time in the registry. It does not update this in-memory value.
                        if (now.Subtract(sourceDomainInfo.LastOldRecordsCleanupTime).TotalHours >= 24)
                        { ExecuteCleanUpProcedures(sqlConn, sourceDomainInfo.DomainName, errorAndLog); }

                        // Set only when InsertDataToSql returns true. Records it skips or treats
                        // as repeats return false without throwing, so they are neither counted as
                        // inserted nor treated as failed.
                        bool anyDataInserted = false;
                        List<AuditO365Result> failedData = new List<AuditO365Result>();

                        foreach (var auditDataResult in auditData.AuditData)
                        {
                            // Each record has its own try, so one failed insert does not stop the
                            // rest of the batch. A failure writes the exception text to the
                            // registry under Changes and DT_INST, and the record is kept in the
                            // failed list.
                            try
                            {
                                if (InsertDataToSql(sqlConn, auditDataResult, auditData.SourceDomainInfo))
                                { anyDataInserted = true; }

                            }
                            catch (Exception ex)
                            {
                                string day = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                                string message = "Connection Failed on : " + day + " \n Reason : " + ex.Message;
                                errorAndLog.WriteLogToRegistry("Changes", sourceDomainInfo.DomainName, "DT_INST", message);
                                failedData.Add(auditDataResult);
                            }



                        }
                        // A record counts as failed only when its insert threw. Rows already
                        // written to some tables for that record before the exception stay in the
                        // database.
                        successfull = failedData.Count == 0;
                        // AddDataToXMLFile overwrites the file at BackupDumpFilePath. When this
                        // method is running as a replay from WriteXmlToSql, the replayed dump is
                        // therefore replaced by the subset that failed again.
                        if (!successfull)   // the dump keeps the failed records alone, for the next try
                        { AddDataToXMLFile(new AuditFinishData { AuditData = failedData, SourceDomainInfo = sourceDomainInfo }, errorAndLog); }
                        // The success note goes to the registry only when at least one row was
                        // actually written, not when every record was skipped.
                        if (anyDataInserted)
                        {
                            string day = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                            string message = "Data insertion successful on : " + day;
                            errorAndLog.WriteLogToRegistry("Changes", sourceDomainInfo.DomainName, "DT_INST", message);
                        }
                        sqlConn.Close();
                    }
                }
                // errorMessage is set only by the master connection test above, so this branch
                // reports an unreachable server. Unlike the messages above, this timestamp is
                // formatted with the current culture, so its '/' separators follow that culture's
                // date separator.
                if (!string.IsNullOrEmpty(errorMessage))
                {

                    string day = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                    string message = "Connection Failed on : " + day + " \n Reason : " + errorMessage;
                    errorAndLog.WriteLogToRegistry("Changes", sourceDomainInfo.DomainName, "DT_INST", message);
                }
            }
            catch (Exception ex)
            {
                // Any other exception is logged here and the method returns false, for example a
                // malformed connection string or a failure inside AddDataToXMLFile's caller path.
                errorAndLog.WriteLog(LogType.Error, "SqlUtility", "FillSqlWithAuditData", DateTime.Now, ex.Message, ex.StackTrace);
            }
            return successfull;
        }

        private void ExecuteCleanUpProcedures(SqlConnection sqlConn, string domainName, ErrorAndLog errorAndLog)
        {
            try
            {
                // The RADAR script runs first. If it throws, the THA script and the registry
                // update are skipped, and the next call tries again because the stored time has
                // not moved.
                using (SqlCommand cmdCleanOld = new SqlCommand(m_strCREATEPROCEDURETO_VK_LEP_EXCH_AUDIT_RADAR, sqlConn))
                {
                    cmdCleanOld.ExecuteNonQuery();
                    cmdCleanOld.Dispose();
                }



                using (SqlCommand cmdThaRadar = new SqlCommand(m_strCREATEPROCEDURETO_VK_LEP_EXCH_AUDIT_THA, sqlConn))
                {
                    cmdThaRadar.ExecuteNonQuery();
                    cmdThaRadar.Dispose();
                }


                // The new cleanup time is written only after both scripts succeed, using the
                // current culture's default date format.
                string lastCleanUpTime = DateTime.Now.ToString();
                RegistryUtility.SetLastCleanUpTime(domainName, lastCleanUpTime, errorAndLog);
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "SqlUtility", "ExecuteCleanUpProcedure", DateTime.Now, ex.Message, ex.StackTrace);
            }
            GC.Collect();
        }

        /// <summary>
        /// Serializes a batch into an AuditData root element with one AuditInfo element per record.
        /// The child element names are the ones WriteXmlToSql switches on, so renaming one here
        /// breaks the replay. An empty batch writes nothing and leaves any existing file as it is.
        /// Any failure, such as a path that cannot be written, is logged, and the records are then
        /// not kept anywhere.
        /// </summary>
        public void AddDataToXMLFile(AuditFinishData auditData, ErrorAndLog errorAndLog)
        {
            try
            {
                if (auditData.AuditData.Count > 0)
                {
                    SourceDomainInfo sourceDomainInfo = auditData.SourceDomainInfo;

                    XmlDocument doc = new XmlDocument();

                    XmlNode rootNode = doc.CreateElement("AuditData");
                    foreach (AuditO365Result auditDataResult in auditData.AuditData)
                    {
                        XmlNode nodeChild = doc.CreateElement("AuditInfo");


                        // The domain comes from the batch's SourceDomainInfo, not from the record.
                        // WriteXmlToSql ignores this element and takes the domain from its own
                        // SourceDomainInfo.
                        XmlNode domainNode = doc.CreateElement("Domain");
                        domainNode.InnerText = sourceDomainInfo.DomainName;
                        nodeChild.AppendChild(domainNode);

                        XmlNode whoNode = doc.CreateElement("Who");
                        whoNode.InnerText = auditDataResult.Who;
                        nodeChild.AppendChild(whoNode);

                        XmlNode whenNode = doc.CreateElement("When");
                        whenNode.InnerText = auditDataResult.When;
                        nodeChild.AppendChild(whenNode);

                        XmlNode whereNode = doc.CreateElement("Where");
                        whereNode.InnerText = auditDataResult.Where;
                        nodeChild.AppendChild(whereNode);

                        XmlNode operationNode = doc.CreateElement("Operation");
                        operationNode.InnerText = auditDataResult.Operation;
                        nodeChild.AppendChild(operationNode);

                        XmlNode objectNode = doc.CreateElement("Object");
                        objectNode.InnerText = auditDataResult.ObjectClass;
                        nodeChild.AppendChild(objectNode);

                        XmlNode objectPathNode = doc.CreateElement("ObjectPath");
                        objectPathNode.InnerText = auditDataResult.ObjectPath;
                        nodeChild.AppendChild(objectPathNode);

                        XmlNode modifyTypeNode = doc.CreateElement("ModifyType");
                        modifyTypeNode.InnerText = auditDataResult.ModifyType;
                        nodeChild.AppendChild(modifyTypeNode);

                        XmlNode IdentityNode = doc.CreateElement("Identity");
                        IdentityNode.InnerText = auditDataResult.Identity;
                        nodeChild.AppendChild(IdentityNode);

                        // bool.ToString writes True or False, which Boolean.TryParse in
                        // WriteXmlToSql reads back.
                        XmlNode skipRecordNode = doc.CreateElement("SkipRecord");
                        skipRecordNode.InnerText = auditDataResult.SkipRecord.ToString();
                        nodeChild.AppendChild(skipRecordNode);

                        XmlNode cmdletNameNode = doc.CreateElement("CmdletName");
                        cmdletNameNode.InnerText = auditDataResult.CmdletName;
                        nodeChild.AppendChild(cmdletNameNode);

                        // Each cmdlet parameter becomes a CmdParam element with a Name attribute
                        // followed by a Value attribute. WriteXmlToSql reads the two attributes by
                        // position, index 0 then 1, so the order of the two Append calls below has
                        // to stay as it is.
                        XmlNode commandletParameterNode = doc.CreateElement("CommandletParameter");

                        foreach (var parameter in auditDataResult.CommandletParameter)
                        {
                            string paramName = parameter.Key;
                            string paramValue = parameter.Value;

                            XmlNode paramNode = doc.CreateElement("CmdParam");
                            XmlAttribute subParamNameAtt = doc.CreateAttribute("Name");
                            subParamNameAtt.Value = paramName;

                            XmlAttribute subParamValueAtt = doc.CreateAttribute("Value");
                            subParamValueAtt.Value = paramValue;

                            paramNode.Attributes.Append(subParamNameAtt);
                            paramNode.Attributes.Append(subParamValueAtt);
                            commandletParameterNode.AppendChild(paramNode);
                        }
                        nodeChild.AppendChild(commandletParameterNode);
                        rootNode.AppendChild(nodeChild);

                    }

                    doc.AppendChild(rootNode);
                    // XmlDocument.Save creates or replaces the file at the path.
                    doc.Save(auditData.SourceDomainInfo.BackupDumpFilePath);
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "SqlUtility", "AddFailedDataToXMLFile", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the values only in the new list, as Item1, and the values only in the old list,
        /// as Item2, each joined with "; " after every value. Except yields distinct values in
        /// first-seen order and compares strings exactly. For example, old "a;b;c" and new "b;c;d"
        /// give added "d; " and removed "a; ". Splitting "a; b" gives "a" and " b", so a change in
        /// spacing alone counts as a change.
        /// </summary>
        private Tuple<string, string> CompareMembers(string[] oldValues, string[] newValues)
        {
            string added = string.Empty;
            string removed = string.Empty;
            // Except is evaluated lazily. The removed set is computed when the second loop
            // enumerates it.
            var removedValues = oldValues.Except(newValues);
            foreach (var currVal in newValues.Except(oldValues))
            {
                added = added + currVal + "; ";
            }

            foreach (var currVal in removedValues)
            {
                removed = removed + currVal + "; ";
            }

            return new Tuple<string, string>(added, removed);
        }

        /// <summary>
        /// Appends the SQL text between two marker lines, but only when the folder exists, so
        /// creating or deleting the folder turns the logging on or off. Only the statement with its
        /// @ placeholders is written, not the bound values. A write error is ignored so that
        /// logging cannot stop an insert.
        /// </summary>
        public void WriteQueryToLogFile(string strQuery)
        {


            string rootPath = @"C:\LAS_Exchange_Query";
            if (Directory.Exists(rootPath))
            {


                string logPath = rootPath + "\\ExchangeQuery.txt";



                string Log = "Query<------------------------> \r\n";
                Log = Log + strQuery;
                Log = Log + "\r\nQuery End<------------------------------->\r\n";
                try
                {
                    File.AppendAllText(logPath, Log);
                }
                catch
                { }


            }
        }

        /// <summary>
        /// Writes one record. It returns true after all writes succeed, and returns false without
        /// writing anything when GenerateWhatString marks the record to skip or when the record
        /// repeats the previous What text and object path. Any insert or update failure is thrown
        /// as an exception naming the table. Inserted rows are not undone when a later statement
        /// fails, because no transaction is used.
        /// </summary>
        private bool InsertDataToSql(SqlConnection sqlConn, AuditO365Result auditDataResult, SourceDomainInfo domainInfo)
        {
            bool succeeded = false;
            bool isMemberCaseExecuted = false;
            try
            {
                string domainName = domainInfo.DomainName;
                string who = auditDataResult.Who;
                string when = auditDataResult.When;
                string where = auditDataResult.Where;
                string operation = auditDataResult.Operation;
                string cmdletName = auditDataResult.CmdletName;
                string objectClass = auditDataResult.ObjectClass;
                string objectPath = auditDataResult.ObjectPath;
                string modifyType = auditDataResult.ModifyType;
                string identity = auditDataResult.Identity;
                string what = string.Empty;
                // Loads every stored attribute and value for this object from the OLD table, keyed
                // on domain, identity, object class and object path. The rows are fetched once
                // here and searched in memory for each parameter below.
                string selectQueryForOld = "Select LAttribute, LValue from  VK_LEP_EXCH_AUDIT_OLD where ( (LDomain = @LDomain) and ( LIdentity = @LIdentity) and ((LObjectClass = @LObjectClass)) and (LObjectPath = @LObjectPath))";
                DataTable dt = new DataTable();
                SqlDataAdapter da;
                da = new SqlDataAdapter(selectQueryForOld, sqlConn);
                AddParameter(da.SelectCommand, "@LDomain", domainName);
                // Apostrophes become backquotes in the lookup keys because rows in the OLD table
                // were stored after the same replacement. Without it, an identity or path
                // containing an apostrophe would never find its stored values.
                AddParameter(da.SelectCommand, "@LIdentity", identity.Replace("'", "`"));
                AddParameter(da.SelectCommand, "@LObjectClass", objectClass);
                AddParameter(da.SelectCommand, "@LObjectPath", objectPath.Replace("'", "`"));
                da.Fill(dt);
                List<WhatFieldCandidate> objWhatFieldCandidates = new List<WhatFieldCandidate>();
                Tuple<string, string> memberCaseStringItem = null;


                foreach (KeyValuePair<string, string> parameter in auditDataResult.CommandletParameter)
                {
                    // When the operation is "Properties Modified" and the identity is known, each
                    // parameter is paired with its previous value. Otherwise the parameters are
                    // listed as plain values with no old value.
                    if ((operation == "Properties Modified")
                        && !string.IsNullOrEmpty(identity))
                    {
                        string attributeName = parameter.Key;
                        string newValue = parameter.Value;
                        // The Identity parameter names the object itself, so it is left out of the
                        // attribute list.
                        if (attributeName != "Identity")
                        {
                            newValue = newValue.Replace("'", "`");
                            objectPath = objectPath.Replace("'", "`");
                            identity = identity.Replace("'", "`");
                            string oldValue = "N/A";

                            // The filter is a DataTable expression built from the attribute name,
                            // not a SQL statement.
                            string whereCondition = "LAttribute='" + attributeName + "'";
                            try
                            {
                                if (dt.Rows.Count > 0)
                                {
                                    // If several stored rows exist for one attribute, sorting by
                                    // LValue ascending picks the smallest value. When no row
                                    // matches, First throws, and the catch below leaves the old
                                    // value as "N/A". A name the filter cannot parse ends the same
                                    // way.
                                    oldValue = dt.Select(whereCondition, "LValue ASC").First()["LValue"].ToString();
                                }

                            }
                            catch (Exception ex)
                            { string err = ex.Message; }

                            // For role group membership with a known previous value, both lists
                            // are split on ';' and compared. Setting the flag sends the whole
                            // record down the member path, where added and removed members are
                            // written as separate rows instead of the general What text.
                            if ((objectClass == "Role Group")
                                   && (operation == "Properties Modified")
                                   && (attributeName == "Members"))
                            {
                                if (oldValue != "N/A")
                                {
                                    string[] oldValueArr = oldValue.Split(';');
                                    string[] newValueArr = newValue.Split(';');
                                    memberCaseStringItem = CompareMembers(oldValueArr, newValueArr);
                                    isMemberCaseExecuted = true;
                                }
                            }
                            // A boolean attribute with no stored history gets the opposite value
                            // as its old value. For example, new "True" shows old "False". Only
                            // the exact strings True and False match.
                            if (oldValue == "N/A")
                            {
                                if (newValue == "True" || newValue == "False")
                                {
                                    if (newValue == "True")
                                    { oldValue = "False"; }
                                    else
                                    { oldValue = "True"; }
                                }
                            }
                            objWhatFieldCandidates.Add(new WhatFieldCandidate
                            {
                                AttributeName = attributeName,
                                NewValue = newValue,
                                OldValue = oldValue
                            });



                        }
                    }
                    else
                    {
                        // In this branch an empty value is shown as "N/A". For a newly created
                        // object, the Name parameter becomes the identity, which is then used as
                        // the key when the OLD table is updated below.
                        string newValue = parameter.Value;
                        if (newValue == "")
                        { newValue = "N/A"; }
                        if (parameter.Key == "Name" && modifyType == "new")
                        {
                            identity = newValue;
                        }
                        if (parameter.Key != "Identity")
                        {
                            objWhatFieldCandidates.Add(new WhatFieldCandidate
                            {
                                AttributeName = parameter.Key,
                                NewValue = newValue,
                                OldValue = string.Empty
                            });
                        }
                    }
                }

                dt.Dispose();
                da.Dispose();
                if (dt != null)
                { dt = null; }
                if (da != null) { da = null; }
                GC.Collect();

                bool skipRecord = false;
                // GenerateWhatString can ask for the record to be skipped. The method then returns
                // false before any table is written or the OLD table is updated, so the next
                // change to this object is still compared with the older stored values.
                string tempWhat = GenerateWhatString(auditDataResult, objWhatFieldCandidates, ref skipRecord);
                if (skipRecord)
                { return succeeded; }
                // The header that names the object class and operation goes in front of the
                // attribute lines. The duplicate check and the inserts below all use the combined
                // text.
                what = SetWhatHeader(tempWhat, operation, objectClass, cmdletName);
                int microseconds = 0;
                string strmicrosec = "";

                what = what.Replace("'", "`");
                objectPath = objectPath.Replace("'", "`");
                identity = identity.Replace("'", "`");
                // The criticality level is chosen from the record's operation. The member path
                // below picks its own level from the member operation instead.
                string Criticality = GetCriticalType(operation);


                // Only the record that directly precedes this one on the same instance is
                // compared, and only after the header and the backquote replacement. For example,
                // two identical records in a row make the second return false with nothing
                // written, and it is not counted as failed.
                if (what == OldWhatValue && objectPath == OldObjectPath)
                    return succeeded;

                // These are updated before the inserts run, so a record whose insert then throws
                // still counts as the previous one for the next comparison.
                OldWhatValue = what;
                OldObjectPath = objectPath;

                // Up to two groups of rows are written: one for added members and one for removed
                // members. Each group goes to all three tables with operation "Members added" or
                // "Members Removed", and both give the criticality High. When the old and new
                // lists match exactly, neither group is written, but the OLD table is still
                // refreshed below.
                if (isMemberCaseExecuted)
                {
                    string additionAndRemovalCase = string.Empty;
                    string commandlet = string.Empty;
                    string additionAndRemovalCriticality = string.Empty;
                    if (!string.IsNullOrEmpty(memberCaseStringItem.Item1))
                    {
                        additionAndRemovalCase = "Role Groups Members added  :";
                        additionAndRemovalCase = additionAndRemovalCase + "\r\n\t\t\t\tAttribute: " + "Members" + " \r\n";
                        // Trim and then TrimEnd(';') remove the final separator. For example, "d;
                        // e; " becomes "d; e".
                        additionAndRemovalCase = additionAndRemovalCase + "\t\t\t\tValue: " + memberCaseStringItem.Item1.Trim().TrimEnd(';') + "\r\n";
                        additionAndRemovalCase = additionAndRemovalCase.Replace("'", "`");
                        commandlet = "Members added";
                        additionAndRemovalCriticality = GetCriticalType(commandlet);
                        MemberCaseInsertIntoTable(sqlConn, domainName, identity, who, when, where
                       , additionAndRemovalCase, cmdletName, commandlet, objectClass, objectPath, additionAndRemovalCriticality);
                    }
                    if (!string.IsNullOrEmpty(memberCaseStringItem.Item2))
                    {
                        additionAndRemovalCase = "Role Groups Members Removed  :";
                        additionAndRemovalCase = additionAndRemovalCase + "\r\n\t\t\t\tAttribute: " + "Members" + " \r\n";
                        additionAndRemovalCase = additionAndRemovalCase + "\t\t\t\tValue: " + memberCaseStringItem.Item2.Trim().TrimEnd(';') + "\r\n";
                        additionAndRemovalCase = additionAndRemovalCase.Replace("'", "`");
                        commandlet = "Members Removed";
                        additionAndRemovalCriticality = GetCriticalType(commandlet);
                        MemberCaseInsertIntoTable(sqlConn, domainName, identity, who, when, where
                           , additionAndRemovalCase, cmdletName, commandlet, objectClass, objectPath, additionAndRemovalCriticality);
                    }

                }
                // The general path writes the same row to VK_LEP_EXCH_AUDIT, RADAR and THA. The
                // filler columns LFrom, Lnvar1-4 and Lint1-4 are written into the SQL text as
                // literals from strmicrosec and microseconds, so the values part ends with
                // '','','','','',0,0,0,0.
                if (isMemberCaseExecuted == false)
                {
                    string queryStrAudit = " insert into VK_LEP_EXCH_AUDIT(LDomain,LWho,_When ,LWhere,LWhat ,LCmdletName,LOperation ,LObjectClass ,LObjectPath ,LIdentity,LFrom,Lnvar1,Lnvar2,Lnvar3,Lnvar4,Lint1,Lint2,Lint3,Lint4,Criticality) values(@LDomain,@LWho,@LWhen,@LWhere,@LWhat,@LCmdletName,@LOperation,@LObjectClass,@LObjectPath,@LIdentity,'" + strmicrosec + "','" + strmicrosec + "','" + strmicrosec + "','" + strmicrosec + "','" + strmicrosec + "'," + microseconds.ToString() + "," + microseconds.ToString() + "," + microseconds.ToString() + "," + microseconds.ToString() + ",@Criticality )";
                    // Only the statement for VK_LEP_EXCH_AUDIT is sent to the query log.
                    WriteQueryToLogFile(queryStrAudit);
                    // Each failure is rethrown as a new exception with the table name.
                    // FillSqlWithAuditData catches it and marks the record as failed, while rows
                    // already inserted into earlier tables stay.
                    try
                    {
                        using (SqlCommand cmdAudit = new SqlCommand(queryStrAudit, sqlConn))
                        {
                            AddAuditParameters(cmdAudit, domainName, who, when, where, what, cmdletName, operation, objectClass, objectPath, identity, Criticality);
                            cmdAudit.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    { throw new Exception("Failed while inserting data to table VK_LEP_EXCH_AUDIT. Reason: " + ex.Message); }

                    queryStrAudit = "insert into VK_LEP_EXCH_AUDIT_RADAR(LDomain,LWho,_When ,LWhere,LWhat ,LCmdletName,LOperation ,LObjectClass ,LObjectPath ,LIdentity,LFrom,Lnvar1,Lnvar2,Lnvar3,Lnvar4,Lint1,Lint2,Lint3,Lint4,Criticality) values(@LDomain,@LWho,@LWhen,@LWhere,@LWhat,@LCmdletName,@LOperation,@LObjectClass,@LObjectPath,@LIdentity,'" + strmicrosec + "','" + strmicrosec + "','" + strmicrosec + "','" + strmicrosec + "','" + strmicrosec + "'," + microseconds.ToString() + "," + microseconds.ToString() + "," + microseconds.ToString() + "," + microseconds.ToString() + ",@Criticality )";

                    try
                    {
                        using (SqlCommand cmdAudit = new SqlCommand(queryStrAudit, sqlConn))

                        {
                            AddAuditParameters(cmdAudit, domainName, who, when, where, what, cmdletName, operation, objectClass, objectPath, identity, Criticality);
                            cmdAudit.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    { throw new Exception("Failed while inserting data to table VK_LEP_EXCH_AUDIT_RADAR. Reason: " + ex.Message); }


                    // The THA row has no cmdlet name or criticality columns, and both of its alert
                    // columns start as N'N/A'.
                    queryStrAudit = " insert into VK_LEP_EXCH_AUDIT_THA(LDomain,LWho,_When ,LWhere,LWhat ,LOperation ,\r\n                                                            LObjectClass ,LObjectPath ,LIdentity,AlertStatus,status_alert,LFrom,Lnvar1,Lnvar2,Lnvar3,Lnvar4,Lint1,Lint2,Lint3,Lint4) values(@LDomain,@LWho,@LWhen,@LWhere,@LWhat,@LOperation,@LObjectClass,@LObjectPath,@LIdentity,N'N/A',N'N/A','" + strmicrosec + "','" + strmicrosec + "','" + strmicrosec + "','" + strmicrosec + "','" + strmicrosec + "'," + microseconds.ToString() + "," + microseconds.ToString() + "," + microseconds.ToString() + "," + microseconds.ToString() + ")";
                    try
                    {
                        using (SqlCommand cmdAudit = new SqlCommand(queryStrAudit, sqlConn))
                        {
                            AddAuditParameters(cmdAudit, domainName, who, when, where, what, cmdletName, operation, objectClass, objectPath, identity, Criticality);
                            cmdAudit.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    { throw new Exception("Failed while inserting data to table VK_LEP_EXCH_AUDIT_THA. Reason: " + ex.Message); }
                }

                // The OLD table is refreshed for new or set modify types (compared
                // case-insensitively) and for property changes, and only when an identity is
                // known. Every parameter is stored, including Identity itself, which the What text
                // leaves out.
                if ((modifyType.ToLower() == "new" || modifyType.ToLower() == "set"
                    || operation == "Properties Modified") && !string.IsNullOrEmpty(identity))
                {
                    foreach (KeyValuePair<string, string> parameter in auditDataResult.CommandletParameter)
                    {
                        string attributeName = parameter.Key;
                        string attributeValue = parameter.Value;
                        // Values are stored with backquotes in place of apostrophes, the same form
                        // the lookup at the start of this method uses.
                        attributeValue = attributeValue.Replace("'", "`");

                        // Only the middle line runs. Every line that starts with -- is a SQL
                        // comment, so no transaction or retry takes place. The statement updates
                        // all rows for the key when a different value is stored, inserts when no
                        // row exists, and does nothing when the same value is already stored. For
                        // example, stored A and new B becomes B, stored B and new B gives no
                        // change, and no row inserts B.
                        string query = @"--RETRY: 
                                --BEGIN TRANSACTION
                                        --BEGIN TRY
                                        if Exists (select LValue from [VK_LEP_EXCH_AUDIT_OLD] where LDomain = @LDomain and LIdentity = @LIdentity and LObjectClass = @LObjectClass and LObjectPath = @LObjectPath and LAttribute = @LAttribute and LValue != @LValue )Begin update [VK_LEP_EXCH_AUDIT_OLD]  set LValue = @LValue where (LDomain = @LDomain and LIdentity = @LIdentity and LObjectClass = @LObjectClass and LObjectPath = @LObjectPath and LAttribute = @LAttribute) end else IF NOT Exists (select LValue from [VK_LEP_EXCH_AUDIT_OLD] where LDomain = @LDomain and LIdentity = @LIdentity and LObjectClass = @LObjectClass and LObjectPath = @LObjectPath and LAttribute = @LAttribute and LValue = @LValue) Begin Insert into [VK_LEP_EXCH_AUDIT_OLD](LDomain,LIdentity ,LObjectClass ,LObjectPath ,LAttribute ,LValue,Lnvar1,Lnvar2,Lnvar3,Lnvar4,Lint1,Lint2,Lint3,Lint4) Values(@LDomain,@LIdentity,@LObjectClass,@LObjectPath,@LAttribute,@LValue,'" + strmicrosec + "','" + strmicrosec + "','" + strmicrosec + "','" + strmicrosec + "'," + microseconds.ToString() + "," + microseconds.ToString() + "," + microseconds.ToString() + "," + microseconds.ToString() + ")END" + @"
                                          --COMMIT TRANSACTION
                                        --END TRY
                                        --BEGIN CATCH

                                            --ROLLBACK TRANSACTION
                                            --IF ERROR_NUMBER() = 1205 -- Deadlock Error Number
                                            --BEGIN
                                                --WAITFOR DELAY '00:00:00.05' -- Wait for 5 ms
                                                --GOTO RETRY -- Go to Label RETRY
                                           -- END
                                       -- END CATCH";

                        // A failure here is thrown after the audit rows were already written, so a
                        // replay of this record can add those audit rows again.
                        try
                        {
                            using (SqlCommand cmd = new SqlCommand(query, sqlConn))
                            {
                                AddParameter(cmd, "@LDomain", domainName);
                                AddParameter(cmd, "@LIdentity", identity);
                                AddParameter(cmd, "@LObjectClass", objectClass);
                                AddParameter(cmd, "@LObjectPath", objectPath);
                                AddParameter(cmd, "@LAttribute", attributeName);
                                AddParameter(cmd, "@LValue", attributeValue);
                                cmd.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex)
                        { throw new Exception("Failed while inserting data to table VK_LEP_EXCH_AUDIT_OLD. Reason: " + ex.Message); }
                    }
                }
                // Reached only after every statement for the record succeeded without a skip.
                succeeded = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return succeeded;
        }

        /// <summary>
        /// Writes one member-change row to VK_LEP_EXCH_AUDIT, RADAR and THA, using the What text,
        /// operation and criticality supplied by the caller. The filler columns use the same
        /// empty-string and zero literals as the general path, and a failure is thrown as an
        /// exception naming the table.
        /// </summary>
        private void MemberCaseInsertIntoTable(SqlConnection sqlConn, string domainName, string identity, string who, string when, string where
                                , string what, string cmdletName, string operation, string objectClass, string objectPath, string criticality)
        {
            string strmicrosec = "";
            int microseconds = 0;
            try
            {
                // This is the only statement of the three that is sent to the query log.
                string queryStrAudit = "   insert into VK_LEP_EXCH_AUDIT(LDomain,LWho,_When ,LWhere,LWhat ,LCmdletName,LOperation ,LObjectClass ,LObjectPath ,LIdentity,LFrom,Lnvar1,Lnvar2,Lnvar3,Lnvar4,Lint1,Lint2,Lint3,Lint4,Criticality) values(@LDomain,@LWho,@LWhen,@LWhere,@LWhat,@LCmdletName,@LOperation,@LObjectClass,@LObjectPath,@LIdentity,'" + strmicrosec + "','" + strmicrosec + "','" + strmicrosec + "','" + strmicrosec + "','" + strmicrosec + "'," + microseconds.ToString() + "," + microseconds.ToString() + "," + microseconds.ToString() + "," + microseconds.ToString() + ",@Criticality )";
                WriteQueryToLogFile(queryStrAudit);
                try
                {
                    using (SqlCommand cmdAudit = new SqlCommand(queryStrAudit, sqlConn))
                    {
                        AddAuditParameters(cmdAudit, domainName, who, when, where, what, cmdletName, operation, objectClass, objectPath, identity, criticality);
                        cmdAudit.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                { throw new Exception("Failed while inserting data to table VK_LEP_EXCH_AUDIT. Reason: " + ex.Message); }

                queryStrAudit = " insert into VK_LEP_EXCH_AUDIT_RADAR(LDomain,LWho,_When ,LWhere,LWhat ,LCmdletName,LOperation ,LObjectClass ,LObjectPath ,LIdentity,LFrom,Lnvar1,Lnvar2,Lnvar3,Lnvar4,Lint1,Lint2,Lint3,Lint4,Criticality) values(@LDomain,@LWho,@LWhen,@LWhere,@LWhat,@LCmdletName,@LOperation,@LObjectClass,@LObjectPath,@LIdentity,'" + strmicrosec + "','" + strmicrosec + "','" + strmicrosec + "','" + strmicrosec + "','" + strmicrosec + "'," + microseconds.ToString() + "," + microseconds.ToString() + "," + microseconds.ToString() + "," + microseconds.ToString() + ",@Criticality )";

                try
                {
                    using (SqlCommand cmdAudit = new SqlCommand(queryStrAudit, sqlConn))

                    {
                        AddAuditParameters(cmdAudit, domainName, who, when, where, what, cmdletName, operation, objectClass, objectPath, identity, criticality);
                        cmdAudit.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                { throw new Exception("Failed while inserting data to table VK_LEP_EXCH_AUDIT_RADAR. Reason: " + ex.Message); }


                // As in the general path, the THA row has no cmdlet or criticality columns and
                // starts with both alert columns set to N/A.
                queryStrAudit = " insert into VK_LEP_EXCH_AUDIT_THA(LDomain,LWho,_When ,LWhere,LWhat ,LOperation ,\r\n                                                        LObjectClass ,LObjectPath ,LIdentity,AlertStatus,status_alert,LFrom,Lnvar1,Lnvar2,Lnvar3,Lnvar4,Lint1,Lint2,Lint3,Lint4) values(@LDomain,@LWho,@LWhen,@LWhere,@LWhat,@LOperation,@LObjectClass,@LObjectPath,@LIdentity,N'N/A',N'N/A','" + strmicrosec + "','" + strmicrosec + "','" + strmicrosec + "','" + strmicrosec + "','" + strmicrosec + "'," + microseconds.ToString() + "," + microseconds.ToString() + "," + microseconds.ToString() + "," + microseconds.ToString() + ")";
                try
                {
                    using (SqlCommand cmdAudit = new SqlCommand(queryStrAudit, sqlConn))
                    {
                        AddAuditParameters(cmdAudit, domainName, who, when, where, what, cmdletName, operation, objectClass, objectPath, identity, criticality);
                        cmdAudit.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                { throw new Exception("Failed while inserting data to table VK_LEP_EXCH_AUDIT_THA. Reason: " + ex.Message); }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Builds the attribute lines of the What text. If no candidate is marked Skipable=false,
        /// which includes an empty list, every candidate is written and the record is flagged to
        /// skip only when its own SkipRecord is set. Otherwise only the non-skipable candidates are
        /// written. For example, with A skipable and B not, only B appears, and with both skipable
        /// and SkipRecord false, both appear. Any exception is swallowed and the text built so far
        /// is kept.
        /// </summary>
        private string GenerateWhatString(AuditO365Result auditDataResult, List<WhatFieldCandidate> objWhatFieldCandidates, ref bool skipRecord)
        {
            var tempWhat = string.Empty;
            try
            {
                bool shouldSkip = true;
                foreach (var whatField in objWhatFieldCandidates)
                {
                    if (!whatField.Skipable)
                    {
                        shouldSkip = false;
                        break;
                    }
                }
                if (shouldSkip)//We skip record for all skipable records
                {
                    if (auditDataResult.SkipRecord)
                    { skipRecord = true; }

                    foreach (var whatField in objWhatFieldCandidates)
                    {
                        if ((auditDataResult.Operation == "Properties Modified")
                            && !string.IsNullOrEmpty(auditDataResult.Identity))
                        {
                            // Property changes with a known identity show the old and new value
                            // for each attribute. Other operations show only the value, using the
                            // same "Attribute:" line.
                            tempWhat += "\r\n\t\t\t\tAttribute: " + whatField.AttributeName + "\r\n";
                            tempWhat += "\t\t\t\tOld Value: " + whatField.OldValue + " \r\n";
                            tempWhat += "\t\t\t\tNew Value: " + whatField.NewValue + "\r\n";

                        }

                        else
                        {
                            tempWhat += "\r\n\t\t\t\tAttribute: " + whatField.AttributeName + "\r\n";
                            tempWhat += "\t\t\t\tValue: " + whatField.NewValue + "\r\n";
                        }
                    }
                }
                else
                {
                    foreach (var whatField in objWhatFieldCandidates)
                    {
                        if (!whatField.Skipable)
                        {
                            if ((auditDataResult.Operation == "Properties Modified")
                            && !string.IsNullOrEmpty(auditDataResult.Identity))
                            {
                                tempWhat += "\r\n\t\t\t\tAttribute: " + whatField.AttributeName + "\r\n";
                                tempWhat += "\t\t\t\tOld Value: " + whatField.OldValue + " \r\n";
                                tempWhat += "\t\t\t\tNew Value: " + whatField.NewValue + "\r\n";

                            }

                            else
                            {
                                tempWhat += "\r\n\t\t\t\tAttribute: " + whatField.AttributeName + "\r\n";
                                tempWhat += "\t\t\t\tValue: " + whatField.NewValue + "\r\n";
                            }

                        }
                    }

                }

            }
            catch
            {
            }
            // A property change that produced no lines falls back to the cmdlet name, so the What
            // text holds more than just the header.
            if (string.IsNullOrEmpty(tempWhat) && auditDataResult.Operation == "Properties Modified")
            { tempWhat = auditDataResult.CmdletName; }
            return tempWhat;
        }

        /// <summary>
        /// Builds the header as "&lt;class&gt; &lt;operation&gt;  : ", for example "Mailbox Deleted
        /// : ". Public folders that are being enabled or disabled read "Public Folder Mail settings
        /// Enabled  : ". For other classes, a cmdlet whose name contains Permission gets an extra
        /// line about added or removed permissions. The checks are case-sensitive, and Add is
        /// tested before Remove.
        /// </summary>
        private string SetWhatHeader(string tempWhat, string operation, string objectClass, string cmdletName)
        {
            string what = string.Empty;
            if (objectClass == "Public Folder" && (operation == "Disabled" || operation == "Enabled"))
            { what = objectClass + " Mail settings " + operation + "  : "; }
            else
            {
                what = objectClass + " " + operation + "  : ";
                if (cmdletName.Contains("Permission") && cmdletName.Contains("Add"))
                { what = what + "\r\n\t\t\tAccess permission(s) are added with following details:"; }
                else if (cmdletName.Contains("Permission") && cmdletName.Contains("Remove"))
                { what = what + "\r\n\t\t\tAccess permission(s) are removed with following details:"; }
            }
            what = what + tempWhat;

            return what;
        }

        /// <summary>
        /// Maps an operation name, compared in lower case, to one of three levels. For example,
        /// "Deleted" and "Members Removed" give High, "Properties Modified" gives Medium, and any
        /// name not listed gives Low.
        /// </summary>
        private string GetCriticalType(string OperationType)
        {
            switch (OperationType.ToLower())
            {
                case "properties modified":
                case "enabled":
                case "cleared":
                case "export":
                case "import":
                case "resume":
                case "started":
                case "suspended":
                    return "Medium";

                case "permission modified":
                case "stopped":
                case "deleted":
                case "members removed":
                case "members added":
                case "disabled":
                    return "High";
                default:
                    return "Low";
            }
        }

        /// <summary>
        /// All accepts every path. SelectedOnly accepts a path that contains any non-empty list
        /// entry. Any other rule value works as an exclusion list, rejecting paths that contain an
        /// entry and accepting the rest. The match is a case-sensitive substring test, so an entry
        /// "ab" also matches a path containing "abc". SelectedOnly with an empty list accepts
        /// nothing.
        /// </summary>
        private bool IsMailboxFilter(string objectPath, MailboxesToAuditSelectionRule mailboxTypeRule, List<string> mailboxListSel)
        {
            if (mailboxTypeRule == MailboxesToAuditSelectionRule.All)
            { return true; }
            else if (mailboxTypeRule == MailboxesToAuditSelectionRule.SelectedOnly)
            {
                foreach (var mailbox in mailboxListSel)
                {
                    if (mailbox != "" && objectPath.Contains(mailbox))
                    { return true; }
                }
            }
            else
            {
                foreach (var mailbox in mailboxListSel)
                {
                    if (mailbox != "" && objectPath.Contains(mailbox))
                    { return false; }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Creates the database with a fixed case-insensitive Latin1 collation. A failure is logged
        /// and also written to the registry under Changes and DT_INST, and then the method returns
        /// normally. The caller then goes on to open the target connection, which fails if the
        /// database was not created.
        /// </summary>
        public void CreateDb(string masterConnectionString, string databaseName, string domainName, ErrorAndLog errorAndLog)
        {

            string sqlCreateDBQuery = string.Format("CREATE DATABASE " + QuoteIdentifier(databaseName) + "  COLLATE SQL_Latin1_General_CP1_CI_AS");
            try
            {
                using (SqlConnection myconn = new SqlConnection(masterConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand(sqlCreateDBQuery, myconn))
                    {
                        myconn.Open();
                        cmd.ExecuteNonQuery();
                        myconn.Close();
                        cmd.Dispose();
                    }
                    myconn.Dispose();
                }
                GC.Collect();
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "SqlUtility", "CreateDb", DateTime.Now, ex.Message, ex.StackTrace);
                errorAndLog.WriteLogToRegistryMBA("Changes", domainName, "DT_INST", "Failed to create database with name " + databaseName + " with reason : " + ex.Message);
            }

        }

        /// <summary>
        /// Runs the table scripts in the order RADAR, AUDIT, OLD, THA and then the index script.
        /// Each script is guarded by an existence check, so running it again changes nothing. The
        /// first failure stops the remaining scripts and is logged, not thrown.
        /// </summary>
        private void CheckOrCreateTables(SqlConnection sqlConnection, ErrorAndLog errorAndLog)
        {
            SqlCommand sqlCommand = null;
            //If the tables are absent then create these Tables and Indexes.
            try
            {
                sqlCommand = new SqlCommand(m_strCREATETABLE_VK_LEP_EXCH_AUDIT_RADAR, sqlConnection);
                sqlCommand.ExecuteNonQuery();
                sqlCommand = new SqlCommand(m_strCREATETABLE_VK_LEP_EXCH_AUDIT, sqlConnection);
                sqlCommand.ExecuteNonQuery();
                sqlCommand = new SqlCommand(m_strCREATETABLE_VK_LEP_EXCH_AUDIT_OLD, sqlConnection);
                sqlCommand.ExecuteNonQuery();
                sqlCommand = new SqlCommand(m_strCREATETABLE_VK_LEP_EXCH_AUDIT_THA, sqlConnection);
                sqlCommand.ExecuteNonQuery();
                sqlCommand = new SqlCommand(m_strCreateIndexQuery, sqlConnection);
                sqlCommand.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "SqlUtility", "CheckOrCreateTables", DateTime.Now, ex.Message, ex.StackTrace);
            }
            finally
            {
                sqlCommand.Dispose();
                sqlCommand = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// Same column set as VK_LEP_EXCH_AUDIT. The table has no key. Its only index is the
        /// clustered index on _When created by the index script, which the cleanup procedure's date
        /// filter also works on.
        /// </summary>
        private string m_strCREATETABLE_VK_LEP_EXCH_AUDIT_RADAR
        {
            get
            {
                return " IF  NOT EXISTS (SELECT * FROM sys.tables WHERE name = N'VK_LEP_EXCH_AUDIT_RADAR') \r\n" +
                    @"                                BEGIN   
                                    CREATE TABLE VK_LEP_EXCH_AUDIT_RADAR ( 
                                            LDomain nvarchar(max), 
                                            LWho nvarchar(max), 
                                            _When datetime,
                                            LWhere nvarchar(max),
                                            LWhat nvarchar(max),
                                            LCmdletName nvarchar(300),
                                            LOperation nvarchar(300),        
                                            LObjectClass nvarchar(300),  
                                            LObjectPath nvarchar(max),   
                                            LFrom nvarchar(max),
                                            Criticality nvarchar(300),
                                            Lnvar1 nvarchar(max),Lnvar2 nvarchar(max),
                                            Lnvar3 nvarchar(max),Lnvar4 nvarchar(max),
                                            Lint1 int,Lint2 int,
                                            Lint3 int,Lint4 int,LIdentity nvarchar(max)) 
                                            END";
            }
        }

        private string m_strCREATETABLE_VK_LEP_EXCH_AUDIT
        {
            get
            {
                return " IF  NOT EXISTS (SELECT * FROM sys.tables WHERE name = N'VK_LEP_EXCH_AUDIT') \r\n" +
                     @"                                BEGIN   
                                    CREATE TABLE VK_LEP_EXCH_AUDIT ( 
                                            LDomain nvarchar(max), 
                                            LWho nvarchar(max), 
                                            _When datetime,
                                            LWhere nvarchar(max),
                                            LWhat nvarchar(max),
                                            LCmdletName nvarchar(300),
                                            LOperation nvarchar(300),        
                                            LObjectClass nvarchar(300),  
                                            LObjectPath nvarchar(max),   
                                            LFrom nvarchar(max),
                                            Criticality nvarchar(300),
                                            Lnvar1 nvarchar(max),Lnvar2 nvarchar(max),
                                            Lnvar3 nvarchar(max),Lnvar4 nvarchar(max),
                                            Lint1 int,Lint2 int,
                                            Lint3 int,Lint4 int,LIdentity nvarchar(max)) 
                                            END";
            }
        }

        /// <summary>
        /// Holds one current value per domain, identity, object class, object path and attribute.
        /// No key enforces that one row per attribute. The update-or-insert statement in
        /// InsertDataToSql keeps it, and the lookup there takes the smallest value if duplicates
        /// exist.
        /// </summary>
        private string m_strCREATETABLE_VK_LEP_EXCH_AUDIT_OLD
        {
            get
            {
                return @"IF  NOT EXISTS (SELECT * FROM sys.tables WHERE name = N'VK_LEP_EXCH_AUDIT_OLD') 
                                BEGIN   
                                    CREATE TABLE VK_LEP_EXCH_AUDIT_OLD ( 
                                            LDomain nvarchar(max), 
                                            LIdentity nvarchar(max),
                                            LObjectClass nvarchar(max),    
                                            LObjectPath nvarchar(max),   
                                            LAttribute nvarchar(max),
                                            LValue nvarchar(max),
                                            Lnvar1 nvarchar(max),Lnvar2 nvarchar(max),Lnvar3 nvarchar(max),Lnvar4 nvarchar(max),
                                            Lint1 int,Lint2 int,Lint3 int,Lint4 int) 
                                            END";
            }
        }

        /// <summary>
        /// Differs from the other audit tables by having AlertStatus and status_alert columns and
        /// no cmdlet name or criticality. Its rows are deleted after one day by the THA cleanup.
        /// </summary>
        private string m_strCREATETABLE_VK_LEP_EXCH_AUDIT_THA
        {
            get
            {
                return " IF  NOT EXISTS (SELECT * FROM sys.tables WHERE name = N'VK_LEP_EXCH_AUDIT_THA') \r\n" +
                     @"                                BEGIN   
                                    CREATE TABLE VK_LEP_EXCH_AUDIT_THA ( 
                                            LDomain nvarchar(max), 
                                            LWho nvarchar(max), 
                                            _When datetime,
                                            LWhere nvarchar(max),
                                            LWhat nvarchar(max),
                                            LOperation nvarchar(300),    
                                            LObjectClass nvarchar(300),  
                                            LObjectPath nvarchar(max),   
                                            LFrom nvarchar(max),
                                            Lnvar1 nvarchar(max),Lnvar2 nvarchar(max),
                                            Lnvar3 nvarchar(max),Lnvar4 nvarchar(max),
                                            Lint1 int,Lint2 int,
                                            Lint3 int,Lint4 int,LIdentity nvarchar(max),AlertStatus nvarchar(max),status_alert nvarchar(1024)) 
                                            END";
            }
        }

        /// <summary>
        /// CREATE PROCEDURE has to be the only statement in its batch, so it is run through EXEC,
        /// which runs it as its own batch. An existing procedure is not altered, so changing the
        /// body here does not affect databases that already have it. The retention passed at the
        /// end, 31 days, applies on every run.
        /// </summary>
        private string m_strCREATEPROCEDURETO_VK_LEP_EXCH_AUDIT_RADAR
        {
            get
            {
                return @"IF NOT EXISTS (SELECT * from sys.objects WHERE object_id = OBJECT_ID('dbo.ExchOnline_sysazo_suite_DelDays_RADAR')) 
                                        BEGIN EXEC (' CREATE PROCEDURE dbo.ExchOnline_sysazo_suite_DelDays_RADAR (@CleanDays INT)
                                        AS BEGIN DELETE FROM VK_LEP_EXCH_AUDIT_RADAR WHERE DATEDIFF(DAY,_When,GETDATE()) > @CleanDays END ') 
                                        END
                                        Exec dbo.ExchOnline_sysazo_suite_DelDays_RADAR @CleanDays = 31;";
            }
        }

        /// <summary>
        /// The same pattern for the THA table, with a retention of 1 day.
        /// </summary>
        private string m_strCREATEPROCEDURETO_VK_LEP_EXCH_AUDIT_THA
        {
            get
            {
                return @"IF NOT EXISTS (SELECT * from sys.objects WHERE object_id = OBJECT_ID('dbo.ExchOnline_sysazo_suite_DelDays_THA')) 
                                        BEGIN EXEC (' CREATE PROCEDURE dbo.ExchOnline_sysazo_suite_DelDays_THA (@CleanDays INT)
                                        AS BEGIN DELETE FROM VK_LEP_EXCH_AUDIT_THA WHERE DATEDIFF(DAY,_When,GETDATE()) > @CleanDays END ') 
                                        END
                                        Exec dbo.ExchOnline_sysazo_suite_DelDays_THA @CleanDays = 1;";
            }
        }

        /// <summary>
        /// Creates a non-unique clustered index on _When, descending, for each of the three audit
        /// tables. Each index is created only when no index with that name exists anywhere in the
        /// database and the table itself exists, so running the script again does nothing.
        /// </summary>
        private string m_strCreateIndexQuery
        {
            get
            {
                return @"IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'ClustIndex-VK_LEP_EXCH_AUDIT-_When')
                    BEGIN
                    IF EXISTS (SELECT * FROM sys.tables WHERE name = 'VK_LEP_EXCH_AUDIT')
                    BEGIN
                    CREATE CLUSTERED INDEX [ClustIndex-VK_LEP_EXCH_AUDIT-_When] ON [dbo].[VK_LEP_EXCH_AUDIT] 
                    (
	                    [_When] DESC
                    ) WITH (STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                    END
                    END
                    IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'ClustIndex-VK_LEP_EXCH_AUDIT_RADAR-_When')
                    BEGIN
                    IF EXISTS (SELECT * FROM sys.tables WHERE name = 'VK_LEP_EXCH_AUDIT_RADAR')
                    BEGIN
                    CREATE CLUSTERED INDEX [ClustIndex-VK_LEP_EXCH_AUDIT_RADAR-_When] ON [dbo].[VK_LEP_EXCH_AUDIT_RADAR] 
                    (
	                    [_When] DESC
                    ) WITH (STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                    END
                    END
                    IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'ClustIndex-VK_LEP_EXCH_AUDIT_THA-_When')
                    BEGIN
                    IF EXISTS (SELECT * FROM sys.tables WHERE name = 'VK_LEP_EXCH_AUDIT_THA')
                    BEGIN
                    CREATE CLUSTERED INDEX [ClustIndex-VK_LEP_EXCH_AUDIT_THA-_When] ON [dbo].[VK_LEP_EXCH_AUDIT_THA] 
                    (
	                    [_When] DESC
                    ) WITH (STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                    END
                    END";
            }
        }

        /// <summary>
        /// Replays the dump written by AddDataToXMLFile. Each child of the root element becomes one
        /// record, element names the switch does not know are ignored, and XmlResolver is null so
        /// no external resources are loaded while parsing. A missing or malformed file, or a
        /// duplicate parameter name, ends the replay with a logged error and leaves the file in
        /// place.
        /// </summary>
        public void WriteXmlToSql(SourceDomainInfo sourceDomainInfo, ErrorAndLog errorAndLog)
        {
            try
            {
                AuditFinishData auditData = new AuditFinishData();
                auditData.AuditData = new List<AuditO365Result>();

                auditData.SourceDomainInfo = sourceDomainInfo;
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;

                doc.Load(sourceDomainInfo.BackupDumpFilePath);
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    AuditO365Result auditDataResult = new AuditO365Result();
                    foreach (XmlNode subNode in node.ChildNodes)
                    {
                        string nodeName = subNode.Name;
                        switch (nodeName)
                        {
                            case "Who":
                                auditDataResult.Who = subNode.InnerText;
                                break;
                            case "When":
                                auditDataResult.When = subNode.InnerText;
                                break;
                            case "Where":
                                auditDataResult.Where = subNode.InnerText;
                                break;
                            case "Operation":
                                auditDataResult.Operation = subNode.InnerText;
                                break;
                            case "CmdletName":
                                auditDataResult.CmdletName = subNode.InnerText;
                                break;
                            case "Object":
                                auditDataResult.ObjectClass = subNode.InnerText;
                                break;
                            case "ObjectPath":
                                auditDataResult.ObjectPath = subNode.InnerText;
                                break;
                            case "ModifyType":
                                auditDataResult.ModifyType = subNode.InnerText;
                                break;
                            case "Identity":
                                auditDataResult.Identity = subNode.InnerText;
                                break;
                            case "SkipRecord":
                                // Text other than True or False, in any letter case, leaves the
                                // flag false. TryParse does not throw, so the surrounding try is
                                // never needed.
                                bool parsedVal = false;
                                try
                                {
                                    Boolean.TryParse(subNode.InnerText, out parsedVal);
                                }
                                catch
                                { }
                                auditDataResult.SkipRecord = parsedVal;
                                break;
                            // Name and value are read from the first and second attribute by
                            // position. Two parameters with the same name make Dictionary.Add
                            // throw, which aborts the whole replay.
                            case "CommandletParameter":
                                auditDataResult.CommandletParameter = new Dictionary<string, string>();
                                foreach (XmlNode commandletParamNode in subNode)
                                {
                                    string paramName = commandletParamNode.Attributes[0].Value;
                                    string paramValue = commandletParamNode.Attributes[1].Value;
                                    auditDataResult.CommandletParameter.Add(paramName, paramValue);
                                }
                                break;
                            // The domain stored in the dump is not used. FillSqlWithAuditData
                            // takes it from the SourceDomainInfo passed in.
                            case "Domain":

                                break;

                        }
                    }
                    auditData.AuditData.Add(auditDataResult);
                }
                // When this returns false because some records failed, the Fill method has already
                // overwritten the file with just those records. When it fails before any insert,
                // for example because the server cannot be reached, the file is left unchanged.
                bool insertionSuccessfull = FillSqlWithAuditData(auditData, false, errorAndLog);

                if (File.Exists(sourceDomainInfo.BackupDumpFilePath))
                {
                    if (insertionSuccessfull)
                    {
                        File.Delete(sourceDomainInfo.BackupDumpFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "SqlUtility", "WriteXmlToSql", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }

        #region Exchange online Type 1  SQL and XML related methods
        /// <summary>
        /// The MBA path keeps already formatted records in three flat tables: this one, a dashboard
        /// copy and a THA copy. EXCH_TYPE1_ONL itself is not trimmed by either MBA cleanup
        /// procedure.
        /// </summary>
        private string m_strCREATETABLE_EXCH_TYPE1_ONL
        {
            get
            {
                return @"IF NOT EXISTS (SELECT * FROM sys.tables WHERE name = N'EXCH_TYPE1_ONL') 
			                BEGIN
			                    CREATE TABLE EXCH_TYPE1_ONL (
                                        ActionPerformedBy nvarchar(265),
                                        ActionPerformedOn nvarchar(265), 
			                            Operation varchar(100),
                                        _When datetime, 
                                        What nvarchar(max), 
                                        DomainName nvarchar(2048), 
                                        severity nvarchar(128)) 
			                            END";
            }
        }

        /// <summary>
        /// Same columns as EXCH_TYPE1_ONL. Its rows are deleted after 31 days by the dashboard
        /// cleanup procedure.
        /// </summary>
        private string m_strCREATETABLE_EXCH_TYPE1_ONL_DASHBOARD
        {
            get
            {
                return "IF  NOT EXISTS (SELECT * FROM sys.tables WHERE name = N'EXCH_TYPE1_ONL_DASHBOARD')\r\n" +
                             @"                                BEGIN 
                                        CREATE TABLE EXCH_TYPE1_ONL_DASHBOARD ( 
                                                ActionPerformedBy nvarchar(265), 
                                                ActionPerformedOn nvarchar(265),
                                                Operation varchar(100),
                                                _When datetime,
                                                What nvarchar(max),
                                                DomainName nvarchar(2048), 
                                                severity nvarchar(128))
                                                END";
            }
        }

        /// <summary>
        /// Adds the two alert columns, which InsertDataToSqlMBA fills with the same AlertStatus
        /// value. Its rows are deleted after 3 days.
        /// </summary>
        private string m_strCREATETABLE_EXCH_TYPE1_ONL_THA
        {
            get
            {
                return "IF  NOT EXISTS (SELECT * FROM sys.tables WHERE name = N'EXCH_TYPE1_ONL_THA') \r\n" +
                             @"			                     BEGIN 
			                            CREATE TABLE EXCH_TYPE1_ONL_THA (
                                                ActionPerformedBy nvarchar(265),
                                                ActionPerformedOn nvarchar(265), 
                                                Operation varchar(100),
                                                _When datetime, 
                                                What nvarchar(max), 
                                                DomainName nvarchar(2048),  
                                                severity nvarchar(128),
                                                AlertStatus nvarchar(max),
                                                status_alert nvarchar(512))
			                                    END";
            }
        }

        /// <summary>
        /// Same create-if-absent-then-run pattern as the other cleanup scripts, with a 31-day
        /// retention on the dashboard table.
        /// </summary>
        private string m_strCREATEPROCEDURETO_EXCH_TYPE1_ONL_DASHBOARD
        {
            get
            {
                return @"IF NOT EXISTS (SELECT * from sys.objects WHERE object_id = OBJECT_ID('dbo.ExchOnline_sysazo_suite_DelDays_MBA_Dashboard')) 
                                        BEGIN EXEC (' CREATE PROCEDURE dbo.ExchOnline_sysazo_suite_DelDays_MBA_Dashboard (@CleanDays INT)
                                        AS BEGIN DELETE FROM EXCH_TYPE1_ONL_DASHBOARD WHERE DATEDIFF(DAY,_When,GETDATE()) > @CleanDays END ') 
                                        END
                                        Exec dbo.ExchOnline_sysazo_suite_DelDays_MBA_Dashboard @CleanDays = 31;";
            }
        }

        /// <summary>
        /// Same pattern, with a 3-day retention on EXCH_TYPE1_ONL_THA.
        /// </summary>
        private string m_strCREATEPROCEDURETO_EXCH_TYPE1_ONL_THA
        {
            get
            {
                return @"IF NOT EXISTS (SELECT * from sys.objects WHERE object_id = OBJECT_ID('dbo.ExchOnline_sysazo_suite_DelDays_MBA_THA')) 
                                        BEGIN EXEC (' CREATE PROCEDURE dbo.ExchOnline_sysazo_suite_DelDays_MBA_THA (@CleanDays INT)
                                        AS BEGIN DELETE FROM EXCH_TYPE1_ONL_THA WHERE DATEDIFF(DAY,_When,GETDATE()) > @CleanDays END ') 
                                        END
                                        Exec dbo.ExchOnline_sysazo_suite_DelDays_MBA_THA @CleanDays = 3;";
            }
        }

        /// <summary>
        /// Creates the descending clustered index on _When for the three MBA tables, each only when
        /// its name is not in use and its table exists.
        /// </summary>
        private string m_strCreateIndexQueryMBA
        {
            get
            {
                return @"IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'ClustIndex-EXCH_TYPE1_ONL-_When')
                    BEGIN
                    IF EXISTS (SELECT * FROM sys.tables WHERE name = 'EXCH_TYPE1_ONL')
                    BEGIN
                    CREATE CLUSTERED INDEX [ClustIndex-EXCH_TYPE1_ONL-_When] ON [dbo].[EXCH_TYPE1_ONL] 
                    (
	                    [_When] DESC
                    ) WITH (STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                    END
                    END 
                    IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'ClustIndex-EXCH_TYPE1_ONL_DASHBOARD-_When')
                    BEGIN
                    IF EXISTS (SELECT * FROM sys.tables WHERE name = 'EXCH_TYPE1_ONL_DASHBOARD')
                    BEGIN
                    CREATE CLUSTERED INDEX [ClustIndex-EXCH_TYPE1_ONL_DASHBOARD-_When] ON [dbo].[EXCH_TYPE1_ONL_DASHBOARD] 
                    (
	                    [_When] DESC
                    ) WITH (STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                    END
                    END 
                    IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'ClustIndex-EXCH_TYPE1_ONL_THA-_When')
                    BEGIN
                    IF EXISTS (SELECT * FROM sys.tables WHERE name = 'EXCH_TYPE1_ONL_THA')
                    BEGIN
                    CREATE CLUSTERED INDEX [ClustIndex-EXCH_TYPE1_ONL_THA-_When] ON [dbo].[EXCH_TYPE1_ONL_THA] 
                    (
	                    [_When] DESC
                    ) WITH (STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                    END
                    END";
            }
        }

        /// <summary>
        /// Runs the three MBA table scripts and then the MBA index script. The first failure stops
        /// the rest and is logged, not thrown.
        /// </summary>
        private void CheckOrCreateTablesMBA(SqlConnection sqlConnection, ErrorAndLog errorAndLog)
        {
            SqlCommand sqlCommand = null;
            //If the tables are absent then create these Tables and Indexes.
            try
            {
                sqlCommand = new SqlCommand(m_strCREATETABLE_EXCH_TYPE1_ONL, sqlConnection);
                sqlCommand.ExecuteNonQuery();
                sqlCommand = new SqlCommand(m_strCREATETABLE_EXCH_TYPE1_ONL_DASHBOARD, sqlConnection);
                sqlCommand.ExecuteNonQuery();
                sqlCommand = new SqlCommand(m_strCREATETABLE_EXCH_TYPE1_ONL_THA, sqlConnection);
                sqlCommand.ExecuteNonQuery();
                sqlCommand = new SqlCommand(m_strCreateIndexQueryMBA, sqlConnection);
                sqlCommand.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "SqlUtility", "CheckOrCreateTablesMBA", DateTime.Now, ex.Message, ex.StackTrace);
            }
            finally
            {
                sqlCommand.Dispose();
                sqlCommand = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// Writes an already formatted record to the three MBA tables. Each insert is guarded by IF
        /// NOT EXISTS on every inserted column, so replaying a record adds no second copy. After a
        /// partial failure, the retry skips the tables that already have the row and fills in the
        /// rest. Unlike InsertDataToSql, it neither keeps instance state nor compares against
        /// stored values.
        /// </summary>
        private bool InsertDataToSqlMBA(SqlConnection sqlConn, AuditO365Result auditDataResult, SourceDomainInfo domainInfo)
        {
            bool succeeded = false;

            try
            {
                string actionPerformedBy = auditDataResult.ActionPerformedBy;
                string actionPerformedOn = auditDataResult.ActionPerformedOn;
                string operation = auditDataResult.Operation;
                string when = auditDataResult.When;
                string what = auditDataResult.What;
                string domainName = auditDataResult.DomainName;
                bool skipRecord = auditDataResult.SkipRecord;
                // Severity is always written as an empty string, and the alert status as N/A. Both
                // are part of the duplicate match as well.
                string severity = "";
                string AlertStatus = "N/A";
                actionPerformedBy = actionPerformedBy.Replace("'", "`");
                actionPerformedOn = actionPerformedOn.Replace("'", "`");
                // Backquotes replace apostrophes before the skip check, so the values compared by
                // IF NOT EXISTS are in the same form as the values already stored.
                what = what.Replace("'", "`");

                // A skipped record returns false. FillSqlWithAuditDataMBA neither counts it as
                // inserted nor treats it as failed.
                if (skipRecord)
                { return succeeded; }


                string queryStrAudit = "IF NOT EXISTS (select * from EXCH_TYPE1_ONL where  \r\n" +
                    @"                                      [ActionPerformedBy] = @ActionPerformedBy And  [ActionPerformedOn] = @ActionPerformedOn And  [Operation] = @Operation" +
                                        @" And  [_When] = @When And  [What] = @What And  [DomainName] = @DomainName And  [severity] = @Severity" +
                                        @") Begin INSERT INTO [EXCH_TYPE1_ONL] ([ActionPerformedBy] ,[ActionPerformedOn] ,[Operation] ,[_When] ,[What] ,[DomainName] ,[severity]) VALUES (" +
                                        @"@ActionPerformedBy ,@ActionPerformedOn,@Operation,@When ,@What" +
                                        @",@DomainName ,@Severity)END";
                WriteQueryToLogFile(queryStrAudit);
                try
                {
                    using (SqlCommand cmdAudit = new SqlCommand(queryStrAudit, sqlConn))
                    {
                        AddMBAParameters(cmdAudit, actionPerformedBy, actionPerformedOn, operation, when, what, domainName, severity, AlertStatus);
                        cmdAudit.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed while inserting data to table EXCH_TYPE1_ONL. Reason: " + ex.Message);
                }

                queryStrAudit = "IF NOT EXISTS (select * from EXCH_TYPE1_ONL_DASHBOARD where  \r\n" +
                @"                                      [ActionPerformedBy] = @ActionPerformedBy And  [ActionPerformedOn] = @ActionPerformedOn And  [Operation] = @Operation" +
                @" And  [_When] = @When And  [What] = @What And  [DomainName] = @DomainName And  [severity] = @Severity" +
                @") Begin INSERT INTO [EXCH_TYPE1_ONL_DASHBOARD] ([ActionPerformedBy] ,[ActionPerformedOn] ,[Operation] ,[_When] ,[What] ,[DomainName] ,[severity]) VALUES (" +
                @"@ActionPerformedBy ,@ActionPerformedOn,@Operation,@When ,@What" +
                @",@DomainName ,@Severity)END";

                WriteQueryToLogFile(queryStrAudit);
                try
                {
                    using (SqlCommand cmdAudit = new SqlCommand(queryStrAudit, sqlConn))
                    {
                        AddMBAParameters(cmdAudit, actionPerformedBy, actionPerformedOn, operation, when, what, domainName, severity, AlertStatus);
                        cmdAudit.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed while inserting data to table EXCH_TYPE1_ONL_DASHBOARD. Reason: " + ex.Message);
                }

                // The THA duplicate check also requires both alert columns to equal @AlertStatus.
                // A row whose alert status was changed after insert therefore no longer matches,
                // and a replay inserts the record again.
                queryStrAudit = "IF NOT EXISTS (select * from EXCH_TYPE1_ONL_THA where  \r\n" +
                @"                                      [ActionPerformedBy] = @ActionPerformedBy And  [ActionPerformedOn] = @ActionPerformedOn And  [Operation] = @Operation And  [_When] = @When And  [What] = @What And  [DomainName] = @DomainName And  [severity] = @Severity And  [AlertStatus] = @AlertStatus And  [status_alert] = @AlertStatus) Begin INSERT INTO [EXCH_TYPE1_ONL_THA] ([ActionPerformedBy] ,[ActionPerformedOn] ,[Operation] ,[_When] ,[What] ,[DomainName] ,[severity],[AlertStatus],[status_alert]) VALUES (" +
                @"@ActionPerformedBy ,@ActionPerformedOn,@Operation,@When ,@What" +
                @",@DomainName ,@Severity ,@AlertStatus,@AlertStatus)END";
                WriteQueryToLogFile(queryStrAudit);
                try
                {
                    using (SqlCommand cmdAudit = new SqlCommand(queryStrAudit, sqlConn))
                    {
                        AddMBAParameters(cmdAudit, actionPerformedBy, actionPerformedOn, operation, when, what, domainName, severity, AlertStatus);
                        cmdAudit.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed while inserting data to table EXCH_TYPE1_ONL_THA. Reason: " + ex.Message);
                }

                succeeded = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return succeeded;
        }

        /// <summary>
        /// Trims the dashboard table to 31 days and the THA table to 3 days. The new time is stored
        /// through the MBA registry setter only when both scripts succeed, so a failure makes the
        /// next call try again.
        /// </summary>
        private void ExecuteCleanUpProceduresMBA(SqlConnection sqlConn, string domainName, ErrorAndLog errorAndLog)
        {
            try
            {
                using (SqlCommand cmdDashCleanOld = new SqlCommand(m_strCREATEPROCEDURETO_EXCH_TYPE1_ONL_DASHBOARD, sqlConn))
                {
                    cmdDashCleanOld.ExecuteNonQuery();
                    cmdDashCleanOld.Dispose();
                }



                using (SqlCommand cmdDelTable = new SqlCommand(m_strCREATEPROCEDURETO_EXCH_TYPE1_ONL_THA, sqlConn))
                {
                    cmdDelTable.ExecuteNonQuery();
                    cmdDelTable.Dispose();
                }

                string lastCleanUpTime = DateTime.Now.ToString();
                RegistryUtility.SetLastCleanUpTimeMBA(domainName, lastCleanUpTime, errorAndLog);
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "SqlUtility", "ExecuteCleanUpProceduresMBA", DateTime.Now, ex.Message, ex.StackTrace);
            }
            GC.Collect();
        }

        /// <summary>
        /// Writes the MBA dump with root element AuditDataMBA. Unlike AddDataToXMLFile, it takes
        /// the domain from each record, because InsertDataToSqlMBA uses the record's own
        /// DomainName. It saves to the same BackupDumpFilePath property and replaces the file
        /// there. An empty batch writes nothing.
        /// </summary>
        public void AddDataToXMLFileMBA(AuditFinishData auditData, ErrorAndLog errorAndLog)
        {
            try
            {
                if (auditData.AuditData.Count > 0)
                {
                    SourceDomainInfo sourceDomainInfo = auditData.SourceDomainInfo;

                    XmlDocument doc = new XmlDocument();

                    XmlNode rootNode = doc.CreateElement("AuditDataMBA");
                    foreach (AuditO365Result auditDataResult in auditData.AuditData)
                    {
                        XmlNode nodeChild = doc.CreateElement("AuditInfo");


                        XmlNode domainNode = doc.CreateElement("Domain");
                        domainNode.InnerText = auditDataResult.DomainName;
                        nodeChild.AppendChild(domainNode);

                        XmlNode actionPerformedOnNode = doc.CreateElement("ActionPerformedOn");
                        actionPerformedOnNode.InnerText = auditDataResult.ActionPerformedOn;
                        nodeChild.AppendChild(actionPerformedOnNode);

                        XmlNode actionPerformedByNode = doc.CreateElement("ActionPerformedBy");
                        actionPerformedByNode.InnerText = auditDataResult.ActionPerformedBy;
                        nodeChild.AppendChild(actionPerformedByNode);

                        XmlNode whenNode = doc.CreateElement("When");
                        whenNode.InnerText = auditDataResult.When;
                        nodeChild.AppendChild(whenNode);

                        XmlNode operationNode = doc.CreateElement("Operation");
                        operationNode.InnerText = auditDataResult.Operation;
                        nodeChild.AppendChild(operationNode);

                        XmlNode whatNode = doc.CreateElement("What");
                        whatNode.InnerText = auditDataResult.What;
                        nodeChild.AppendChild(whatNode);

                        XmlNode skipRecordNode = doc.CreateElement("SkipRecord");
                        skipRecordNode.InnerText = auditDataResult.SkipRecord.ToString();
                        nodeChild.AppendChild(skipRecordNode);

                        rootNode.AppendChild(nodeChild);
                    }
                    doc.AppendChild(rootNode);
                    doc.Save(auditData.SourceDomainInfo.BackupDumpFilePath);
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "SqlUtility", "AddFailedDataToXMLFileMBA", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Replays the MBA dump. The root element name is not checked, so the child elements alone
        /// decide which fields are filled, and here the Domain element is used. The file is deleted
        /// only when FillSqlWithAuditDataMBA reports that every record went through.
        /// </summary>
        public void WriteXmlToSqlMBA(SourceDomainInfo sourceDomainInfo, ErrorAndLog errorAndLog)
        {
            try
            {
                AuditFinishData auditData = new AuditFinishData();
                auditData.AuditData = new List<AuditO365Result>();

                auditData.SourceDomainInfo = sourceDomainInfo;
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;

                doc.Load(sourceDomainInfo.BackupDumpFilePath);
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    AuditO365Result auditDataResult = new AuditO365Result();
                    foreach (XmlNode subNode in node.ChildNodes)
                    {
                        string nodeName = subNode.Name;
                        switch (nodeName)
                        {
                            case "Domain":
                                auditDataResult.DomainName = subNode.InnerText;
                                break;
                            case "ActionPerformedOn":
                                auditDataResult.ActionPerformedOn = subNode.InnerText;
                                break;
                            case "ActionPerformedBy":
                                auditDataResult.ActionPerformedBy = subNode.InnerText;
                                break;
                            case "What":
                                auditDataResult.What = subNode.InnerText;
                                break;
                            case "When":
                                auditDataResult.When = subNode.InnerText;
                                break;
                            case "Operation":
                                auditDataResult.Operation = subNode.InnerText;
                                break;
                            // As in WriteXmlToSql, any text other than True or False leaves
                            // SkipRecord false.
                            case "SkipRecord":
                                bool parsedVal = false;
                                try
                                {
                                    Boolean.TryParse(subNode.InnerText, out parsedVal);
                                }
                                catch
                                { }
                                auditDataResult.SkipRecord = parsedVal;
                                break;

                        }
                    }
                    auditData.AuditData.Add(auditDataResult);
                }
                // A false result with failed records means the file has already been rewritten
                // with only those records. A false result from an unreachable server leaves the
                // file as it was.
                bool insertionSuccessfull = FillSqlWithAuditDataMBA(auditData, false, errorAndLog);

                if (File.Exists(sourceDomainInfo.BackupDumpFilePath))
                {
                    if (insertionSuccessfull)
                    {
                        File.Delete(sourceDomainInfo.BackupDumpFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "SqlUtility", "WriteXmlToSqlMBA", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Follows the same steps as FillSqlWithAuditData, but uses the MBA tables, the MBA cleanup
        /// time and the MBA procedures. Every registry message is written twice, once under
        /// MBAChanges with DT_INST_MBA and once under Changes with DT_INST. It returns true for an
        /// empty batch or when no record threw.
        /// </summary>
        public bool FillSqlWithAuditDataMBA(AuditFinishData auditData, bool retryFailedData, ErrorAndLog errorAndLog)
        {
            bool successfull = false;
            try
            {
                if (auditData.AuditData.Count == 0)
                { return true; }
                SourceDomainInfo sourceDomainInfo = auditData.SourceDomainInfo;
                string ConnectionString = sourceDomainInfo.SqlConnectionString;
                SqlConnectionStringBuilder conBuilder = new SqlConnectionStringBuilder(ConnectionString);
                string masterConnectionString = Common.GetMasterConnectionString(conBuilder.DataSource, conBuilder.UserID, conBuilder.Password);
                string errorMessage = string.Empty;
                if (ValidateSqlConnection(masterConnectionString, ref errorMessage))
                {
                    if (CheckDatabaseExists(masterConnectionString, conBuilder.InitialCatalog, errorAndLog) == false)
                    {
                        CreateDb(masterConnectionString, conBuilder.InitialCatalog, sourceDomainInfo.DomainName, errorAndLog);

                    }
                    using (SqlConnection sqlConn = ValidateSqlConnection(ConnectionString, errorAndLog))
                    {

                        sqlConn.Open();
                        CheckOrCreateTablesMBA(sqlConn, errorAndLog);
                        DateTime now = DateTime.Now;
                        // Uses the MBA cleanup time, which is separate from the one used for the
                        // VK_LEP_EXCH_AUDIT tables, so the two cleanups run on their own 24-hour
                        // schedules.
                        if (now.Subtract(sourceDomainInfo.LastOldRecordsCleanupTimeMBA).TotalHours >= 24)
                        { ExecuteCleanUpProceduresMBA(sqlConn, sourceDomainInfo.DomainName, errorAndLog); }
                        bool anyDataInserted = false;
                        List<AuditO365Result> failedData = new List<AuditO365Result>();

                        foreach (var auditDataResult in auditData.AuditData)
                        {
                            try
                            {
                                // A record that InsertDataToSqlMBA skips returns false. It is
                                // neither counted as inserted nor saved to the dump.
                                if (InsertDataToSqlMBA(sqlConn, auditDataResult, auditData.SourceDomainInfo))
                                { anyDataInserted = true; }

                            }
                            catch (Exception ex)
                            {
                                string day = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                                string message = "Connection Failed on : " + day + " \n Reason : " + ex.Message;
                                // The failure is recorded under both registry locations before the
                                // record is kept for the dump.
                                errorAndLog.WriteLogToRegistryMBA("MBAChanges", sourceDomainInfo.DomainName, "DT_INST_MBA", message);
                                errorAndLog.WriteLogToRegistryMBA("Changes", sourceDomainInfo.DomainName, "DT_INST", message);
                                failedData.Add(auditDataResult);
                            }



                        }
                        // Only records whose insert threw are rewritten to the dump. Because of
                        // the duplicate checks, replaying them later adds no second copy of rows
                        // that already reached some tables.
                        successfull = failedData.Count == 0;
                        if (!successfull)   // the dump keeps the failed records alone, for the next try
                        { AddDataToXMLFileMBA(new AuditFinishData { AuditData = failedData, SourceDomainInfo = sourceDomainInfo }, errorAndLog); }
                        if (anyDataInserted)
                        {
                            string day = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                            string message = "Data insertion successful on : " + day;
                            errorAndLog.WriteLogToRegistryMBA("MBAChanges", sourceDomainInfo.DomainName, "DT_INST_MBA", message);
                            errorAndLog.WriteLogToRegistryMBA("Changes", sourceDomainInfo.DomainName, "DT_INST", message);
                        }

                        sqlConn.Close();
                    }
                }
                // Reports an unreachable server under both registry locations. As in
                // FillSqlWithAuditData, this timestamp follows the current culture's date
                // separator.
                if (!string.IsNullOrEmpty(errorMessage))
                {

                    string day = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                    string message = "Connection Failed on : " + day + " \n Reason : " + errorMessage;
                    errorAndLog.WriteLogToRegistryMBA("MBAChanges", sourceDomainInfo.DomainName, "DT_INST_MBA", message);
                    errorAndLog.WriteLogToRegistryMBA("Changes", sourceDomainInfo.DomainName, "DT_INST", message);
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "SqlUtility", "FillSqlWithAuditDataMBA", DateTime.Now, ex.Message, ex.StackTrace);
            }
            return successfull;
        }

        #endregion
    }
}
