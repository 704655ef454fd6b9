using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Security;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using ExchBGCS;

namespace ExchMailAuditCS
{
    /// <summary>
    /// Reaches Exchange Online of one tenant with an app's credentials over remote PowerShell
    /// </summary>
    public class CExchAuditEnable
    {
        private string m_strClientID;
        private string m_strSecretKey;
        private string m_strModernDomainName;
        private string m_strEndPointUri;

        /// <param name="strEndPointUri">remote PowerShell endpoint; empty for Office 365's own</param>
        public CExchAuditEnable(string strClientID, string strSecretKey, string strModernDomainName, string strEndPointUri)
        {
            m_strClientID = strClientID;
            m_strSecretKey = strSecretKey;
            m_strModernDomainName = strModernDomainName;
            m_strEndPointUri = string.IsNullOrEmpty(strEndPointUri) ? Common.DefaultO365EndPointUri : strEndPointUri;
        }

        private Runspace OpenRunspace()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

            AuthenticationContext authContext = new AuthenticationContext("https://login.windows.net/" + m_strModernDomainName);
            ClientCredential clientCredential = new ClientCredential(m_strClientID, m_strSecretKey);
            string token = "Bearer " + authContext.AcquireTokenAsync("https://outlook.office365.com", clientCredential).Result.AccessToken;

            SecureString securePassword = new SecureString();
            foreach (char ch in token)
            {
                securePassword.AppendChar(ch);
            }

            PSCredential creds = new PSCredential(m_strClientID + "@" + m_strModernDomainName, securePassword);
            WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri(m_strEndPointUri + "&BasicAuthToOAuthConversion=true"), Common.DefaultO365SchemaUri, creds);
            connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
            connectionInfo.MaximumConnectionRedirectionCount = 40;

            Runspace runSpace = RunspaceFactory.CreateRunspace(connectionInfo);
            try
            {
                runSpace.Open();
            }
            catch
            {
                runSpace.Dispose();
                throw;
            }
            return runSpace;
        }

        /// <summary>
        /// True when a token is issued for the app and Exchange Online accepts it
        /// </summary>
        public bool ValidateCredentials()
        {
            try
            {
                using (Runspace runSpace = OpenRunspace())
                {
                    runSpace.Close();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Primary SMTP address, display name and user principal name of every mailbox
        /// </summary>
        public List<Tuple<string, string, string>> GetExchEmails()
        {
            List<Tuple<string, string, string>> result = new List<Tuple<string, string, string>>();
            using (Runspace runSpace = OpenRunspace())
            {
                using (Pipeline cmd = runSpace.CreatePipeline())
                {
                    Command getMailbox = new Command("Get-Mailbox");
                    getMailbox.Parameters.Add("ResultSize", "unlimited");
                    cmd.Commands.Add(getMailbox);

                    foreach (PSObject mailbox in cmd.Invoke())
                    {
                        result.Add(new Tuple<string, string, string>(Convert.ToString(mailbox.Properties["PrimarySmtpAddress"].Value), Convert.ToString(mailbox.Properties["DisplayName"].Value), Convert.ToString(mailbox.Properties["UserPrincipalName"].Value)));
                    }
                }
                runSpace.Close();
            }
            return result;
        }
    }
}
