/*
 * Pairs a source domain's info with its list of audit result records; disposing or finalizing
 * clears both references and forces a garbage collection.
 */
using System;
using System.Collections.Generic;

namespace ExchBGCS
{
    public class AuditFinishData: IDisposable
    {
        ~AuditFinishData()
        {
            this.Dispose();
        }
        public SourceDomainInfo SourceDomainInfo { get; set; }
        public List<AuditO365Result> AuditData { get; set; }
        #region IDisposable Support
        public void Dispose()
        {
            SourceDomainInfo = null;
            AuditData = null;
            GC.Collect();
        }
        #endregion
    }
}
