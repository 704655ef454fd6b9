/*
 * Holds one audit record as flat string fields: who, when, where and what, the cmdlet and its
 * parameters, and mailbox-item details such as folders and subjects. It also carries a SkipRecord
 * flag. Dispose nulls every reference property and forces a collection, and the finalizer calls it
 * too. Every value is plain text, so dates and paths stay in whatever form the producer stored
 * them.
 */
using System.Collections.Generic;

namespace ExchBGCS
{
    public class AuditO365Result:System.IDisposable
    {

        ~AuditO365Result()
        {
            this.Dispose();
        }
        public string Who { get; set; }
        public string When { get; set; }
        public string Where { get; set; }
        public string CmdletName { get; set; }
        public string Operation { get; set; }
        public string ObjectClass { get; set; }
        public string ModifyType { get; set; }
        public string ObjectPath { get; set; }
        public string Identity { get; set; }
        public string What { get; set; }
        /// <summary>
        /// Defaults to false; nothing in this class sets or reads it.
        /// </summary>
        public bool SkipRecord { get; set; }
        /// <summary>
        /// Keyed by parameter name; it stays null until assigned, and Dispose sets it back to null.
        /// </summary>
        public Dictionary<string, string> CommandletParameter { get; set; }

        #region IDisposable Support
        public void Dispose()
        {   
            Who = null;
            When = null; 
            Where = null;
            CmdletName = null;
            Operation = null;
            ObjectClass = null;
            ModifyType = null;
            ObjectPath = null;
            Identity = null; 
            What = null; 
            CommandletParameter = null;
            ActionPerformedBy = null;
            ActionPerformedOn = null;
            LogonType = null;
            FolderPath = null;
            ItemSubject = null;
            SourceItemSubject = null;
            From = null;
            ToolUsed = null;
            DomainName = null;
            DestFolderPath = null;
            System.GC.Collect();
        }
        #endregion

        public string ActionPerformedBy { get; set; }
        public string ActionPerformedOn { get; set; }
        public string LogonType { get; set; }
        public string FolderPath { get; set; }
        public string ItemSubject { get; set; }
        public string SourceItemSubject { get; set; }
        public string From { get; set; }
        public string ToolUsed { get; set; }
        public string DomainName { get; set; }
        public string DestFolderPath { get; set; }
    }

}
