/*
 * Pulls Office 365 audit content and directory users into the program through OAuth-authenticated
 * HTTP calls, and records in a local SQLite file which audit content blobs have already been
 * handled. OAuthMessageHandler obtains an app-only bearer token when it is built. RetrieveContent
 * and FillAllUserInformation each build one, assign it to messageHandler and wrap it in an
 * HttpClient. RetrieveContent opens a CSqlLiteHandler named after the tenant and content type,
 * skips content IDs it already holds, hands each new blob to JsonPrettify, marks the blob
 * processed and then closes the handler, which also prunes old rows. FillAllUserInformation pages
 * through Graph users and stores each SID-form ID with its user principal name, and all network
 * calls block on Result or Wait.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Net.Http;
using System.IO;
using ExchBGCS;
using System.Windows.Forms;
using Newtonsoft.Json;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System.Threading;
using System.Security.Cryptography;

namespace ExchBGCS
{
    public partial class ExchangeAuditOffice365 : IDisposable
    {
        public partial class CWebHook
        {
            /// <summary>
            /// Turns a GUID-form object ID into an "S-1-12-1-" SID string by reading the GUID's 16
            /// bytes as four unsigned 32-bit integers. Input that is not a GUID is returned
            /// unchanged, and so is any input whose conversion throws.
            /// </summary>
            private string ConvertIdToSID(string strId)
            {
                try
                {
                    Guid guidOutput;
                    // TryParse rejects null, empty and non-GUID text, so a user principal name or
                    // an already converted SID passes straight through.
                    if (!Guid.TryParse(strId, out guidOutput))
                    {
                        return strId;
                    }

                    // ToByteArray stores the first three GUID fields little-endian, so the parts
                    // are not the hex groups read left to right:
                    // 00000001-0000-0000-0000-000000000000 gives bytes 01 00 00 00 first and
                    // yields "S-1-12-1-1-0-0-0" on a little-endian machine.
                    byte[] bytes = guidOutput.ToByteArray();

                    UInt32 accountDomainSidPart1 = BitConverter.ToUInt32(bytes, 0);
                    UInt32 accountDomainSidPart2 = BitConverter.ToUInt32(bytes, 4);
                    UInt32 accountDomainSidPart3 = BitConverter.ToUInt32(bytes, 8);
                    UInt32 accountDomainSidPart4 = BitConverter.ToUInt32(bytes, 12);

                    return "S-1-12-1-" + accountDomainSidPart1.ToString() + "-" + accountDomainSidPart2.ToString() + "-" + accountDomainSidPart3.ToString() + "-" + accountDomainSidPart4.ToString();
                }
                catch (Exception Ex)
                {
                }
                return strId;
            }
        
            /// <summary>
            /// Walks every page of the Graph users list and makes one InsertRecord call per user on
            /// the handler passed by ref, with the uppercased SID-form ID and the user principal
            /// name. A failed page ends the walk quietly, and users stored from earlier pages stay
            /// in place.
            /// </summary>
            public void FillAllUserInformation(string tenantId, string clientId, string secret,ref CSqlLiteHandlerResolveUserId objCSqlLiteHandlerResolveUserId)
            {
                try
                {
                    // With bGraph true the handler asks for a Graph token, and the empty URL
                    // argument is not used.
                    messageHandler = new OAuthMessageHandler(tenantId, clientId, secret, new HttpClientHandler(), "",true);
                    using (HttpClient httpClient = new HttpClient(messageHandler))
                    {

                        httpClient.BaseAddress = new Uri("https://graph.microsoft.com");
                        httpClient.Timeout = new TimeSpan(0, 2, 00);
                        string strUsers = "https://graph.microsoft.com/v1.0/users";
                        // The loop runs again only when a page supplied @odata.nextLink, which
                        // holds the full URL of the next page.
                        while (strUsers != "")
                        {
                
                            var message = new HttpRequestMessage(new HttpMethod("GET"), strUsers);
                            // This is cleared before the request, so a page without nextLink, or a
                            // failed request, ends the loop.
                            strUsers = "";
                            var task = httpClient.SendAsync(message, HttpCompletionOption.ResponseHeadersRead);
                            var response = task.Result;
                            // A non-success status stops paging without writing to the log.
                            if (response.IsSuccessStatusCode == false)
                            {
                                break;
                            }

                            var streamTask = response.Content.ReadAsStreamAsync();
                            var contentString = new StreamReader(streamTask.Result).ReadToEnd();



                            dynamic users = JsonConvert.DeserializeObject(contentString);
                            // Enumerating the deserialized root yields its top-level JSON
                            // properties. Because strUsers is read only after this loop, nextLink
                            // and value are both handled whatever order they arrive in.
                            foreach (var u in users)
                            {
                                try
                                {

                                    string propertyName = u.Name;
                                    if (propertyName == "@odata.nextLink")
                                    {
                                        strUsers = u.Value;
                                    }

                                    if (propertyName == "value")
                                    {
                                        // The value array is parsed again from its text to get an
                                        // enumerable of user objects.
                                        var v = Newtonsoft.Json.JsonConvert.DeserializeObject(u.Value.ToString());
                                        foreach (var user in v)
                                        {
                                            string id = user.id;
                                            id = ConvertIdToSID(id);
                                            // Uppercasing changes only IDs that failed GUID
                                            // parsing, since a converted SID holds no letters. A
                                            // null id throws here, and the catch below then drops
                                            // the rest of that page's users.
                                            id = id.ToUpper();
                                            string userPrincipalName = user.userPrincipalName;
                                           
                                            objCSqlLiteHandlerResolveUserId.InsertRecord(id, userPrincipalName);

                                        }

                                    }
                                }
                                catch (Exception Ex)
                                {
                                    // The error is logged and the loop moves on to the next
                                    // top-level property of the page.
                                    m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "FillAllUserInformation", DateTime.Now, Ex.Message, Ex.StackTrace);
                                }
                            }



                            Console.WriteLine("Processing completed");
                        }
                    }
                }
                catch (Exception Ex)
                {
                    // This catches failures in token acquisition, transport and JSON parsing.
                    // Nothing is rethrown, so the caller cannot tell a partial fill from a full
                    // one.
                    m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "FillAllUserInformation", DateTime.Now, Ex.Message, Ex.StackTrace);
                }
            }
            
            /// <summary>
            /// Keeps a SQLite table of content IDs with the local time each was recorded, which
            /// RetrieveContent uses to skip blobs it already handled. Every method logs and
            /// swallows its own exceptions, so after a failed open the lookups return false and the
            /// writes do nothing.
            /// </summary>
            public class CSqlLiteHandler
            {

                /// <summary>
                /// The connection is created in the constructor and closed only by CloseDatabase.
                /// It is non-null after construction even when Open failed.
                /// </summary>
                private SQLiteConnection  m_objSQLite;

                public ErrorAndLog m_errorAndLog;
                /// <summary>
                /// Prunes old rows and then closes the connection. Call it once at the end, since
                /// no method reopens the connection.
                /// </summary>
                public void CloseDatabase()
                {
                    try
                    {
                        if (m_objSQLite != null)
                        {
                            // Deletes rows inserted more than two days before now; closing at noon
                            // on day 10 removes rows from before noon on day 8. A content ID that
                            // is listed again after that is no longer found by GetIfProcessed.
                            SQLiteCommand cmd = new SQLiteCommand("Delete from PROCESSED_RECORD where date_inserted<@date_inserted ", m_objSQLite);
                            cmd.Parameters.AddWithValue("@date_inserted", DateTime.Now.AddDays(-2));
                            cmd.ExecuteNonQuery();
                        }
                    }catch(Exception ex)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "CloseDatabase", DateTime.Now, ex.Message, ex.StackTrace);
                    }

                    // Kept in its own try so that closing still runs when pruning fails.
                    try
                    {
                        if (m_objSQLite != null)
                        {
                            m_objSQLite.Close();
                        }
                    }catch(Exception ex)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "CloseDatabase", DateTime.Now, ex.Message, ex.StackTrace);
                    }

                }
                public CSqlLiteHandler(string strDbFileName, ErrorAndLog errorAndLog)
                {
                    m_errorAndLog = errorAndLog;
                    string strDestinationPath = Application.ExecutablePath;
                    // Cutting at the last separator drops the executable's file name and leaves
                    // its folder.
                    int ind=strDestinationPath.LastIndexOf(Path.DirectorySeparatorChar);
                    strDestinationPath = strDestinationPath.Substring(0, ind);
                    if(strDestinationPath[strDestinationPath.Length-1] !='\\')
                    {
                        strDestinationPath += "\\";
                    }
                    strDestinationPath += "ProcessedDb\\";
                    if (!Directory.Exists(strDestinationPath))
                    {
                        Directory.CreateDirectory(strDestinationPath);
                    }
                    strDestinationPath += strDbFileName;

                    if (File.Exists(strDestinationPath))
                    {
                        m_objSQLite = new SQLiteConnection("Data Source=\"" + strDestinationPath + "\";Version=3;");
                    }
                    else
                    {
                        // The "New = true" option is added only when the file does not exist yet.
                        m_objSQLite = new SQLiteConnection("Data Source=\"" + strDestinationPath + "\";Version=3;New = true");
                    }
                    try
                    {
                        m_objSQLite.Open();
                    }catch(Exception ex)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "CSqlLiteHandler", DateTime.Now, ex.Message, ex.StackTrace);
                    }
                    try
                    {
                        if (m_objSQLite != null)
                        {
                            // Turning synchronous writes off and keeping the rollback journal in
                            // memory gives faster writes, but recent rows can be lost if the
                            // process or machine crashes.
                            SQLiteCommand cmd = new SQLiteCommand("PRAGMA synchronous = OFF", m_objSQLite);
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = "PRAGMA journal_mode = MEMORY";
                            cmd.ExecuteNonQuery();
                        }
                    } catch (Exception ex)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "CSqlLiteHandler", DateTime.Now, ex.Message, ex.StackTrace);
                    }

                    try
                    {
                        if (m_objSQLite != null)
                        {
                            // The table has no key or uniqueness constraint, so the same ID can
                            // appear in several rows.
                            SQLiteCommand cmd = new SQLiteCommand("CREATE TABLE IF NOT EXISTS 'PROCESSED_RECORD' ( " +
                                    "date_inserted datetime " +
                                    ", m_record_ID TEXT " +
                                    " )", m_objSQLite);

                            cmd.ExecuteNonQuery();

                            // Two statements run in one command. The date index serves the prune
                            // in CloseDatabase, and the record ID index serves GetIfProcessed.
                            cmd.CommandText = "CREATE INDEX IF NOT EXISTS PROCESSED_RECORD_dt_idx ON PROCESSED_RECORD (date_inserted);" +
                                "CREATE INDEX IF NOT EXISTS PROCESSED_RECORD_record_ID_idx ON PROCESSED_RECORD (m_record_ID);"
                                ;

                            cmd.ExecuteNonQuery();
                        }
                    }catch(Exception ex)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "CSqlLiteHandler", DateTime.Now, ex.Message, ex.StackTrace);
                    }
                }
               

                /// <summary>
                /// Returns true when at least one row holds the given content ID. No row, an
                /// unusable connection or any error gives false, which makes the caller treat the
                /// content as new.
                /// </summary>
                public bool GetIfProcessed(string strcontentId)
                {
                    try
                    {
                        if (m_objSQLite != null)
                        {

                            using SQLiteCommand cmd = new SQLiteCommand("select date_inserted from PROCESSED_RECORD where m_record_ID = @m_record_ID LIMIT 1", m_objSQLite);
                            cmd.Parameters.AddWithValue("@m_record_ID", strcontentId);
                            using SQLiteDataReader r = cmd.ExecuteReader();

                            if (r.HasRows)
                            {
                                while (r.Read())
                                {
                                    
                                    // A stored value that cannot be read as a date throws here
                                    // into the catch, so the method returns false.
                                    DateTime dt = r.GetDateTime(0);

                                    return true;
                                }
                            }
                        }
                    }catch(Exception ex)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "GetIfProcessed", DateTime.Now, ex.Message, ex.StackTrace);
                    }
                    return false;

                }
                /// <summary>
                /// Appends a row stamped with the current local time. Recording the same ID twice
                /// adds a second row, which GetIfProcessed tolerates through LIMIT 1.
                /// </summary>
                public void SetProcessedTrue(string strcontentId)
                {
                    try
                    {
                        if (m_objSQLite != null)
                        {

                            SQLiteCommand cmd = new SQLiteCommand("INSERT INTO PROCESSED_RECORD (" +
                             " " +
                              " date_inserted " +
                               " , m_record_ID " +
                                   ") " +
                                   "VALUES(@date_inserted, @m_record_ID)", m_objSQLite);

                            // The prune in CloseDatabase also uses local time, so the two-day
                            // window is measured on the same clock.
                            cmd.Parameters.AddWithValue("@date_inserted", DateTime.Now);
                            cmd.Parameters.AddWithValue("@m_record_ID", strcontentId);
                            cmd.ExecuteNonQuery();

                        }
                    }catch(Exception ex)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "SetProcessedTrue", DateTime.Now, ex.Message, ex.StackTrace);
                    }
                }

            }


        
        public partial class OAuthMessageHandler : DelegatingHandler
        {

            AuthenticationHeaderValue authHeader;
            public OAuthMessageHandler(string tenantId, string clientId, string secret, HttpMessageHandler innerHandler,string strUrl, bool bGraph = false)
                : base(innerHandler)
            {
                AuthenticationContext authenticationContext = new AuthenticationContext("https://login.windows.net/" + tenantId, false);
                ClientCredential clientCred = new ClientCredential(clientId, secret);

                AuthenticationResult authenticationResult = null;
                if (bGraph)
                {
                    // Task.Run runs the await on a pool thread while Wait blocks this thread. A
                    // failure comes out of Wait as an AggregateException.
                    Task.Run(async () =>
                    {


                        authenticationResult = await authenticationContext.AcquireTokenAsync("https://graph.microsoft.com/", clientCred);
                    }).Wait();
                }
                else
                {
                    Task.Run(async () =>
                    {

                      
                        authenticationResult = await authenticationContext.AcquireTokenAsync("https://" + strUrl, clientCred);
                    }).Wait();
                }

                // The token is read only once, and the bearer header built from it is kept in
                // authHeader for the handler's lifetime.
                string token = authenticationResult.AccessToken;
                authHeader = new AuthenticationHeaderValue("Bearer", token);
            }

        }


        /// <summary>
        /// Lists the available content blobs of one content type for a tenant, then downloads and
        /// parses those not yet recorded, filling the two lists through JsonPrettify. Returns an
        /// empty string when nothing failed; otherwise it returns error text.
        /// </summary>
        public string RetrieveContent(string tenantId, string clientId, string secret, string AuditType , ref List<CAdminAuditLogList> objCAdminAuditLogList, ref List<CMailBoxAuditLogList> objCMailBoxAuditLogList,string strUrl)
        {
            string strReturn = "";
            // Each tenant and content type gets its own database file, named from tenantId and
            // AuditType plus ".exch".
            CSqlLiteHandler objCSqlLiteHandler = new CSqlLiteHandler(tenantId + AuditType + ".exch", m_errorAndLog);
            string strWholeContent = "";

            try
            {
                messageHandler = new OAuthMessageHandler(tenantId, clientId, secret, new HttpClientHandler(),strUrl);
                using (HttpClient httpClient = new HttpClient(messageHandler))
                {

                    httpClient.BaseAddress = new Uri("https://" + strUrl);
                    // This five-minute timeout covers every request in the method, blob downloads
                    // included.
                    httpClient.Timeout = new TimeSpan(0, 5, 00);
                    string strNextPageUri = "";

                    do
                    {
                        strNextPageUri.Trim();
                        HttpResponseMessage response;
                        if (strNextPageUri == "")
                        {
                            // The first request lists content from the activity feed subscriptions
                            // endpoint for this content type. Later pages use the URI the service
                            // returned.
                            response = httpClient.GetAsync("https://" + strUrl + "/api/v1.0/" + tenantId + "/activity/feed/subscriptions/content?contentType=" + AuditType + "&PublisherIdentifier=" + tenantId, HttpCompletionOption.ResponseContentRead).Result;
                        }
                        else
                        {
                            response = httpClient.GetAsync(strNextPageUri, HttpCompletionOption.ResponseContentRead).Result;
                        }
                        if (response.IsSuccessStatusCode)
                        {
                            var streamTask = response.Content.ReadAsStreamAsync();
                            var contentString = new StreamReader(streamTask.Result).ReadToEnd();

                            strNextPageUri = "";
                            IEnumerable<string> nextPageUriValues;
                            // Paging follows the NextPageUri response header, not the body. When
                            // the header is absent the do-while ends.
                            if (response.Headers.TryGetValues("NextPageUri", out nextPageUriValues))
                            {
                                strNextPageUri = nextPageUriValues.First();
                            }

                            Console.WriteLine("Processing completed");

                            // The page's listing is checked against the database before any blob
                            // is fetched. Each pair holds a content ID and its content URI.
                            List<KeyValuePair<string, string>> toBeProccessed = new List<KeyValuePair<string, string>>();
                            dynamic alerts = JsonConvert.DeserializeObject(contentString);
                            foreach (var alert in alerts)
                            {
                                string contentURL = alert.contentUri;
                                string contentId = alert.contentId;
                                if (objCSqlLiteHandler.GetIfProcessed(contentId) == false)
                                {
                                    toBeProccessed.Add(new KeyValuePair<string, string>(contentId, contentURL));
                                }
                            }

                      
                            foreach (KeyValuePair<string, string> item in toBeProccessed)
                            {
                                try
                                {
                                    var subTask = httpClient.GetAsync(item.Value);
                                    var response2 = subTask.Result;


                                    // A blob that returns a failed status is skipped without
                                    // logging or marking, so a later run requests it again while
                                    // it is still listed.
                                    if (response2.IsSuccessStatusCode)
                                    {
                                        var responseBody = response2.Content.ReadAsStringAsync().Result;
                                        responseBody = JsonPrettify(responseBody, ref objCAdminAuditLogList, ref objCMailBoxAuditLogList,ref objCSqlLiteHandler);


                                        // The blob is marked only after JsonPrettify returns, so
                                        // an exception while parsing leaves it unmarked and it is
                                        // retried on a later run.
                                        objCSqlLiteHandler.SetProcessedTrue(item.Key);
                                        strWholeContent += responseBody;

                                    }
                                }
                                catch (Exception ex)
                                {
                                    m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "RetrieveContent", DateTime.Now, ex.Message, ex.StackTrace);
                                    // Per-blob errors are appended, each after a newline, and
                                    // processing continues with the next blob.
                                    strReturn += "\n" + ex.ToString();
                                }

                            }

                        }
                        else
                        {
                            // A failed listing replaces any collected text with the reason phrase
                            // and stops paging. Blobs handled on earlier pages stay marked.
                            strReturn = response.ReasonPhrase;

                            break;
                        }
                    } while (strNextPageUri != "");
                }

            }
            catch (Exception ex)
            {
                m_errorAndLog.WriteLog(LogType.Error, "ExchangeAuditOffice365", "RetrieveContent", DateTime.Now, ex.Message, ex.StackTrace);
                // The full exception text replaces anything collected so far.
                strReturn = ex.ToString();
            }

            // Reached on every path, because the outer catch handles every exception, so pruning
            // and closing happen once per call.
            objCSqlLiteHandler.CloseDatabase();
            return strReturn;
        }


    }



}
}
