/*
 * Defines the event plumbing and record shapes for collecting Exchange Online audit data.
 * Completion events use two delegate types, each paired with an args class that carries a list of
 * AuditO365Result plus a success flag and error text. A DelegatingHandler adds an authorization
 * header to every HTTP request that passes through it. Two flat record classes hold single mailbox
 * and admin audit log rows as strings.
 */
using System;
using System.Collections.Generic;
using System.Security.Authentication;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Windows.Forms;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Newtonsoft.Json;


using System.Data.SQLite;

using System.Runtime.CompilerServices;

namespace ExchBGCS
{
	public partial class ExchangeAuditOffice365 : IDisposable
	{

		public delegate void ExchangeAuditCompleteHandler(object sender, ExchangeAuditFinishEventArgs e);
		/// <summary>
		/// The MBA variant differs only in its args type, so a subscriber has to match the delegate
		/// to the args class it expects.
		/// </summary>
		public delegate void ExchangeAuditCompleteHandlerMBA(object sender, ExchangeAuditFinishEventArgsMBA e);

        public partial class CWebHook
        {
            public partial class OAuthMessageHandler : DelegatingHandler
            {
                protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
                {

                    // This replaces any Authorization header already on the request with
                    // authHeader before the request goes on to the inner handler.
                    request.Headers.Authorization = authHeader;

                    // Call the inner handler.
                    return base.SendAsync(request, cancellationToken);
                }
            }
    }

            /// <summary>
            /// Every field is a string, including the m_strLastAccessed timestamp, so consumers
            /// must parse any date themselves.
            /// </summary>
            public class CMailBoxAuditLogList
            {
                public string m_strLastAccessed;
                public string m_strMailboxResolvedOwnerName;
                public string m_strLogonUserDisplayName;
                public string m_strOperation;
                public string m_strLogonType;
                public string m_strClientIPAddress;
                public string m_strClientInfoString;
                public string m_strSourceItemSubjectsList;
                public string m_strItemSubject;
                public string m_strFolderPathName;
                public string m_strDestFolderPathName;
                public string m_strClientProcessName;
                public string m_strSendAsUserSmtp;
                public string m_strSendOnBehalfOfUserSmtp;
                public string m_strDestMailboxOwnerUPN;
                public string m_strMailboxOwnerUPN;
            }

            public class CAdminAuditLogList
            {
                public string m_strCaller;
                public string m_strCmdletName;
                public string m_strObjectModified;
                public string m_strRunDate;
                public string m_strOriginatingServer;
                public string m_strClientIP;
                /// <summary>
                /// A list of pairs keeps the parameters in order and allows repeated names, which a
                /// dictionary would not.
                /// </summary>
                public List<KeyValuePair<string, string>> m_ListParameters;
            }

    }


	public class ExchangeAuditFinishEventArgs : EventArgs
	{
		public List<AuditO365Result> AuditDataList { get; set; }
		public bool Success { get; set; }
		public string ErrorString { get; set; }
	}

	public class ExchangeAuditFinishEventArgsMBA : EventArgs
	{
		/// <summary>
		/// This matches ExchangeAuditFinishEventArgs except for the list's property name.
		/// </summary>
		public List<AuditO365Result> AuditDataListMBA { get; set; }
		public bool Success { get; set; }
		public string ErrorString { get; set; }
	}

}
