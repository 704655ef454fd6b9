/*
 * Holds the source domain and logging objects for an Office 365 Exchange audit, exposes completion
 * events, and ties finalization to Dispose.
 */
using System;
using System.Management.Automation;
using Newtonsoft.Json;

namespace ExchBGCS
{
    public partial class ExchangeAuditOffice365 : IDisposable
    {
        private SourceDomainInfo m_sourceDomainInfo { get; set; }
        private ErrorAndLog m_errorAndLog { get; set; }

        /// <summary>
        /// Logon type and operation names are fixed per-instance lists.
        /// </summary>
        private string[] strArrLogonType = new string[] { "Admin", "Delegate", "Owner" };
        private string[] strArrOperations = new string[] { "Update", "Copy", "Move", "MoveToDeletedItems", "SoftDelete", "HardDelete", "FolderBind", "SendAs", "SendOnBehalf", "MessageBind", "Create" };

        /// <summary>
        /// Both arguments are stored as given, without null checks.
        /// </summary>
        public ExchangeAuditOffice365(SourceDomainInfo sourceMailboxInfo, ErrorAndLog errorAndLog)
        {
            m_sourceDomainInfo = sourceMailboxInfo;
            m_errorAndLog = errorAndLog;
        }
        /// <summary>
        /// Subscribers attach here; the two events use different delegate types.
        /// </summary>
        public event ExchangeAuditCompleteHandler ExchangeAuditComplete;
        public event ExchangeAuditCompleteHandlerMBA ExchangeAuditCompleteMBA;
        public SourceDomainInfo SourceDomainInfo { get => m_sourceDomainInfo; set => m_sourceDomainInfo = value; }

        /// <summary>
        /// The finalizer routes through Dispose, so cleanup also runs when a caller never disposes.
        /// </summary>
        ~ExchangeAuditOffice365()
        {
            Dispose();
        }
    }
}
