/*
 * Turns a JSON array of Office 365 audit records into admin-audit and mailbox-audit entries,
 * appended to the caller's lists, and uses a SQLite-backed store to skip records already handled.
 * Each record's Id is checked first. RecordType then picks one of two paths: type 1 becomes an
 * admin entry with its cmdlet parameters, while types 2 and 3 must pass operation, logon-type and
 * user-ID filters before they become a mailbox entry. A record is marked processed only when its
 * body runs through to the end of the per-record block. Errors are written through m_errorAndLog
 * and are not thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Mail;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using System.Data.SQLite;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.Win32;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace ExchBGCS
{
    public partial class ExchangeAuditOffice365 : IDisposable
    {

        public partial class CWebHook
        {
            /// <summary>
            /// The input must be a JSON array, and each element is read through dynamic member
            /// access. A wrong shape throws inside the per-record try. Results go only into the two
            /// ref lists, which are appended to and never cleared, and the method always returns an
            /// empty string.
            /// </summary>
            public string JsonPrettify(string json, ref List<CAdminAuditLogList> objCAdminAuditLogListList, ref List<CMailBoxAuditLogList> objCMailBoxAuditLogListList, ref CSqlLiteHandler objCSqlLiteHandler)
            {
                try
                {
                    // If the text is not valid JSON, the exception lands in the outer catch,
                    // nothing is added and the empty string is returned.
                    dynamic parsedJson = JsonConvert.DeserializeObject(json);
                    // Loop through all the records that we have fetched. 
                    foreach (var log in parsedJson)
                    {
                        try
                        {

                            string strId = log.Id;

                            // Records already recorded in the SQLite store are skipped first, so a
                            // batch that overlaps an earlier one adds no duplicate entries.
                            if (objCSqlLiteHandler.GetIfProcessed(strId))
                            {
                                continue;
                            }

                            // Recordtype - 1 is ExchangeAdmin
                            // Recordtype - 2 and 3 are mailbox item records
                            // UserType - 0 is Regular, 1 is Reserved 2 is Admin, 3 is DcAdmin, 4 is System,  5 is Application

                            string strRecordType = log.RecordType;
                            // Records of any other type skip this whole block but are still marked
                            // processed below, so they are dropped for good without producing an
                            // entry.
                            if (strRecordType == "1" || strRecordType == "2" || strRecordType == "3")
                            {
                                string strUserType = log.UserType;
                                // UserType 3 and 4 are dropped here. Because continue jumps past
                                // SetProcessedTrue, such records are not marked and are checked
                                // again whenever they reappear in the input. A UserType that
                                // matches neither value lets the record through.
                                if(strUserType == "3" || strUserType == "4")
                                {
                                   continue;
                                }

                                CAdminAuditLogList objCAdminAuditLogList;
                                // For log.UserType values check https://msdn.microsoft.com/en-us/library/office/dn879017.aspx#Anchor_2
                                if (strRecordType == "1")
                                {
                                    // Admin entry fields come straight from the record: UserId
                                    // becomes the caller, Operation the cmdlet name and ObjectId
                                    // the modified object.
                                    objCAdminAuditLogList = new CAdminAuditLogList();
                                    objCAdminAuditLogList.m_strCaller = log.UserId;
                                    objCAdminAuditLogList.m_strCmdletName = log.Operation;
                                    objCAdminAuditLogList.m_strObjectModified = log.ObjectId;

                                    // CreationTime is converted to the host's local time and then
                                    // formatted; for example, 12:30:00 UTC on a host two hours
                                    // ahead is stored as 14:30:00. The '/' in the pattern is the
                                    // current culture's date separator, so the stored text can
                                    // differ between hosts.
                                    DateTime dtRunDate = log.CreationTime; 
                                    objCAdminAuditLogList.m_strRunDate = dtRunDate.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss");

                                    objCAdminAuditLogList.m_strOriginatingServer = log.OriginatingServer;
                                    objCAdminAuditLogList.m_strClientIP = log.ClientIP;
                                    // Parameters and Id are echoed to the console for every admin
                                    // record, and this happens before the null check on
                                    // Parameters.
                                    Console.WriteLine("{0} {1}", log.Parameters, log.Id);
                                    // A record without Parameters leaves m_ListParameters as the
                                    // CAdminAuditLogList constructor set it.
                                    if (log.Parameters != null)
                                    {
                                        objCAdminAuditLogList.m_ListParameters = new List<KeyValuePair<string, string>>();
                                        foreach (var oParameter in log.Parameters)
                                        {
                                            // A parameter that fails to read is logged and
                                            // skipped, and the other parameters and the record
                                            // itself are kept. The pairs keep their input order,
                                            // and duplicate names are not merged.
                                            try
                                            {
                                                string strName = oParameter.Name;
                                                string strValue = oParameter.Value;
                                                objCAdminAuditLogList.m_ListParameters.Add(new KeyValuePair<string, string>(strName, strValue));
                                            }
                                            catch (Exception oException)
                                            {
                                                m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "JsonPrettify", System.DateTime.Now, oException.Message, oException.StackTrace);
                                            }
                                        }

                                    }
                                    objCAdminAuditLogListList.Add(objCAdminAuditLogList);
                                }
                                else if (strRecordType == "2" || strRecordType == "3")
                                {
                                    // The list is rebuilt for each mailbox record. Contains
                                    // compares exactly and case-sensitively, so "create", or any
                                    // operation not among these eleven, is rejected.
                                    List<string> operation_keywords_list = new List<string>();
                                    operation_keywords_list.Add("Create");
                                    operation_keywords_list.Add("Copy");
                                    operation_keywords_list.Add("FolderBind");
                                    operation_keywords_list.Add("MessageBind");
                                    operation_keywords_list.Add("HardDelete");
                                    operation_keywords_list.Add("Move");
                                    operation_keywords_list.Add("MoveToDeletedItems");
                                    operation_keywords_list.Add("SoftDelete");
                                    operation_keywords_list.Add("Update");
                                    operation_keywords_list.Add("SendAs");
                                    operation_keywords_list.Add("SendOnBehalf");
                                    string strOperation = log.Operation;
                                    // As with the UserType filter, a rejected operation skips
                                    // SetProcessedTrue and leaves the record unmarked.
                                    if (operation_keywords_list.Contains(strOperation) == false)
                                    {
                                        continue;
                                    }
                                    // If LogonType is not 0, 1, 2 or 6 (4,5,7) - then ignore this email.  
                                    // 0 - Owner, 1 - Delegate, 2 - Admin, 3 - DCAdmin, 4 - System, 5 - App, 6 - Microsoft Datacenter/Service
                                    string strLogonType = log.LogonType;
                                    // Logon types outside 0, 1, 2 and 6, including a missing one,
                                    // build no entry but still fall through to SetProcessedTrue.
                                    // Unlike the filters above, these records are therefore marked
                                    // and never looked at again.
                                    if (strLogonType == "0" || strLogonType == "1" || strLogonType == "2" || strLogonType == "6")
                                    {
                                        String strUserId = log.UserId;

                                        // A null UserId throws here; the per-record catch logs it
                                        // and the record stays unmarked. IDs starting with
                                        // "S-1-5-" are logged at error level at each step below.
                                        if (strUserId.IndexOf("S-1-5-") == 0)
                                        {
                                            m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "JSONPARSE", System.DateTime.Now, "GOT SID 1", strUserId);
                                            // Such IDs shorter than 18 characters produce no entry
                                            // and, through continue, stay unmarked. For example, a
                                            // 12-character ID is dropped, while one of 18 or more
                                            // is logged again and kept, with that text stored as
                                            // the logon user.
                                            if (strUserId.Length < 18)
                                            {
                                                m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "JSONPARSE", System.DateTime.Now, "GOT SID 2", strUserId);
                                                continue;
                                            }
                                            else
                                            {
                                                m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "JSONPARSE", System.DateTime.Now, "GOT SID 3", strUserId);
                                            }
                                        }
                                      

                                        CMailBoxAuditLogList objCMailBoxAuditLogList;
                                        objCMailBoxAuditLogList = new CMailBoxAuditLogList();
                                        DateTime dtlastAccessed_CreationDate = log.CreationTime;
                                        string strLastAccessed = dtlastAccessed_CreationDate.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss");

                                        // Owner name priority: it starts as MailboxOwnerUPN, is
                                        // replaced by MailboxResolvedOwnerName when that is
                                        // present, and then by DestMailboxOwnerUPN when that is
                                        // present. A record carrying all three stores the
                                        // destination UPN.
                                        string strMailboxResolvedOwnerName = log.MailboxOwnerUPN;

                                        string strLogonUserDisplayName = log.UserId;

                                        strOperation = log.Operation;
                                        // The stored logon type is whatever GetLogonType returns
                                        // for the raw code, not the code itself.
                                        string strLogonTypeName = GetLogonType(strLogonType);
                                     

                                        string strClientIPAddress = log.ClientIPAddress;
                                        string strClientInfoString = log.ClientInfoString;
                                        
                                   
                                        // These start as empty strings, so subject and folder
                                        // fields missing from the record are stored as empty.
                                        // Values copied directly from the record, such as the
                                        // client process or the UPNs, can instead end up null.
                                        string strSourceItemSubjectsList = "";
                                        string strItemSubject = "";
                                        string strFolderPathName = "";
                                        // DestfolderPathName is for Move Operations or Copy Operations where an email is moved to another folder.
                                        string strDestFolderPathName = "";
                                        string strClientProcessName = log.ClientProcessName;
                                        string strSendAsUserSmtp = log.SendAsUserSmtp;
                                        string strSendOnBehalfOfUserSmtp = log.SendOnBehalfOfUserSmtp;

                                        string strDestMailboxOwnerUPN = log.DestMailboxOwnerUPN;

                                        string strMailboxOwnerUPN = log.MailboxOwnerUPN;

                                        if(log.MailboxResolvedOwnerName != null)
                                        {
                                            strMailboxResolvedOwnerName = log.MailboxResolvedOwnerName;
                                        }

                                        if (log.DestMailboxOwnerUPN != null)
                                        {
                                            strMailboxResolvedOwnerName = strDestMailboxOwnerUPN;
                                        }

                                        if (log.Item != null)
                                        {
                                            // We need just the subject of the most recently accessed email if available.  
                                            strItemSubject = log.Item.Subject;
                                        }

                                        // Subject and Attachments of the items are below
                                        if (log.AffectedItems != null)
                                        {
                                            // Subjects are joined in order with " , ", so subjects
                                            // "A" and "B" become "A , B". While the list is still
                                            // empty, an empty subject is simply replaced by the
                                            // next one, so leading empty subjects disappear.
                                            foreach (var oAffectedItem in log.AffectedItems)
                                            {
                                                string strItemSubjects = oAffectedItem.Subject;
                                                string strAttachments = oAffectedItem.Attachments;
                                                // Each affected item with a parent folder overwrites
                                                // the folder path, so only the last such item's
                                                // folder survives this loop.
                                                if (oAffectedItem.ParentFolder != null)
                                                {
                                                    strFolderPathName = oAffectedItem.ParentFolder.Path;
                                                }

                                                if (strSourceItemSubjectsList == "")
                                                {
                                                    strSourceItemSubjectsList = strItemSubjects;
                                                }
                                                else
                                                {
                                                    strSourceItemSubjectsList = strSourceItemSubjectsList + " , " + strItemSubjects;
                                                }
                                            }
                                        }

                                        // Folder paths are appended with the same separator to
                                        // whatever the affected items left. For example, an item
                                        // in "Inbox" plus folders "A" and "B" gives "Inbox , A ,
                                        // B".
                                        if (log.Folders != null)
                                        {
                                            foreach (var oFolder in log.Folders)
                                            {
                                                if (strFolderPathName == "")
                                                {
                                                    strFolderPathName = oFolder.Path;
                                                }
                                                else
                                                {
                                                    strFolderPathName = strFolderPathName + " , " + oFolder.Path;
                                                }
                                            }
                                        }

                                        // A single Folder value replaces everything gathered from
                                        // AffectedItems and Folders.
                                        if (log.Folder != null)
                                        {
                                            strFolderPathName = log.Folder.Path;
                                        }

                                        // The destination path comes only from DestFolder; without
                                        // it the field stays an empty string.
                                        if (log.DestFolder != null)
                                        {
                                            strDestFolderPathName = log.DestFolder.Path;
                                        }

                                        objCMailBoxAuditLogList.m_strLastAccessed = strLastAccessed;
                                        objCMailBoxAuditLogList.m_strMailboxResolvedOwnerName = strMailboxResolvedOwnerName;
                                        objCMailBoxAuditLogList.m_strLogonUserDisplayName = strLogonUserDisplayName;
                                        objCMailBoxAuditLogList.m_strOperation = strOperation;
                                        objCMailBoxAuditLogList.m_strLogonType = strLogonTypeName;
                                        objCMailBoxAuditLogList.m_strClientIPAddress = strClientIPAddress;
                                        objCMailBoxAuditLogList.m_strClientInfoString = strClientInfoString;
                                        objCMailBoxAuditLogList.m_strSourceItemSubjectsList = strSourceItemSubjectsList;
                                        objCMailBoxAuditLogList.m_strItemSubject = strItemSubject;
                                        objCMailBoxAuditLogList.m_strFolderPathName = strFolderPathName;
                                        objCMailBoxAuditLogList.m_strDestFolderPathName = strDestFolderPathName;
                                        objCMailBoxAuditLogList.m_strClientProcessName = strClientProcessName;
                                        objCMailBoxAuditLogList.m_strSendAsUserSmtp = strSendAsUserSmtp;
                                        objCMailBoxAuditLogList.m_strSendOnBehalfOfUserSmtp = strSendOnBehalfOfUserSmtp;
                                        objCMailBoxAuditLogList.m_strDestMailboxOwnerUPN = strDestMailboxOwnerUPN;
                                        objCMailBoxAuditLogList.m_strMailboxOwnerUPN = strMailboxOwnerUPN;
                                        // Only records that pass every filter above reach this
                                        // point and add an entry.
                                        objCMailBoxAuditLogListList.Add(objCMailBoxAuditLogList);

                                    }
                                }
                            }
                            // only a record that was read through is marked, so that one that failed is read again
                            objCSqlLiteHandler.SetProcessedTrue(strId);
                        }
                        catch (Exception oException)
                        {
                            // Any exception while reading one record, such as a property of an
                            // unexpected type, is logged and the loop moves on to the next record.
                            // The failed record is not marked, so it is read again later.
                            m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "JsonPrettify", System.DateTime.Now, oException.Message, oException.StackTrace);
                        }

                    }
                }
                catch (Exception oExceptionMain)
                {
                    // Reached when the text cannot be parsed or enumerated. Entries added to the
                    // lists before the failure stay there.
                    m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "JsonPrettify", System.DateTime.Now, oExceptionMain.Message, oExceptionMain.StackTrace);
                }
                // The return value carries nothing; all output lives in the ref lists and in the
                // processed marks in the SQLite store.
                return "";
            }

        }
    }
}
