using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ExchBGCS.Tests
{
    /// <summary>
    /// Runs ExchangeAuditOffice365 for a domain the test fills (behind the licence check) with Form1's own
    /// completion handlers joined as Form1 joins them, and keeps what each event carried.
    /// </summary>
    class AuditHarness
    {
        public readonly List<ExchangeAuditFinishEventArgs> Admin = new List<ExchangeAuditFinishEventArgs>();
        public readonly List<ExchangeAuditFinishEventArgsMBA> Mailbox = new List<ExchangeAuditFinishEventArgsMBA>();
        readonly Form1 m_Form;

        public AuditHarness()
        {
            m_Form = (Form1)FormatterServices.GetUninitializedObject(typeof(Form1));
            SetProperty("m_ErrorAndLog", new ErrorAndLog(DateTime.Now, false));
            SetProperty("m_DomainsUnderProcessingQueue", new List<string>());
        }

        void SetProperty(string name, object value) =>
            typeof(Form1).GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(m_Form, value);

        T FormHandler<T>(string name) where T : Delegate =>
            (T)Delegate.CreateDelegate(typeof(T), m_Form, typeof(Form1).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance));

        public void Run(SourceDomainInfo info)
        {
            ExchangeAuditOffice365 audit = new ExchangeAuditOffice365(info, new ErrorAndLog(DateTime.Now, false));
            audit.ExchangeAuditComplete += (s, e) => Admin.Add(e);
            audit.ExchangeAuditCompleteMBA += (s, e) => Mailbox.Add(e);
            audit.ExchangeAuditComplete += FormHandler<ExchangeAuditOffice365.ExchangeAuditCompleteHandler>("ExchangeAuditComplete");
            audit.ExchangeAuditCompleteMBA += FormHandler<ExchangeAuditOffice365.ExchangeAuditCompleteHandlerMBA>("ExchangeAuditCompleteMBA");
            audit.AuditExchangeOffice365();
        }

        /// <summary>The dump folder Form1 writes for a domain (under Mono, beside the program's folder).</summary>
        public static string DumpFolder(string domain, string folder)
        {
            string programFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            return Path.Combine(Path.GetDirectoryName(programFolder), domain + "(Exchange Online)", folder);
        }

        /// <summary>Forgets what earlier audits of a domain left: cached content ids, registry values, dumps.</summary>
        public static void Reset(string domain)
        {
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(Common.RegistryDefaultExchDomainsList + "\\" + domain, false);
            File.Delete(Path.GetDirectoryName(Application.ExecutablePath) + "\\ProcessedDb\\" + domain + "Audit.Exchange.exch");
            foreach (string folder in new[] { "DT_INST_FAILD", "DT_INST_FAILD_MBA" })
                if (Directory.Exists(DumpFolder(domain, folder)))
                    Directory.Delete(DumpFolder(domain, folder), true);
        }
    }
}
