// Stand-in for PowerShell remoting (System.Management.Automation), which Mono has not.
// Only the members ExchBGCS calls. A runspace sends its pipeline as JSON over HTTPS to the
// connection URI with the credential as Basic authentication, through the machine's proxy
// settings like every HTTP call of the program; stubs/README.md gives the wire format.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Newtonsoft.Json.Linq;

namespace System.Management.Automation
{
    public class PSCredential
    {
        public PSCredential(string userName, SecureString password)
        {
            UserName = userName;
            Password = password;
        }
        public string UserName { get; }
        public SecureString Password { get; }

        internal string GetPlainPassword()
        {
            IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(Password);
            try { return Marshal.PtrToStringUni(ptr); }
            finally { Marshal.ZeroFreeGlobalAllocUnicode(ptr); }
        }
    }

    public class PSPropertyInfo
    {
        public PSPropertyInfo(string name, object value) { Name = name; Value = value; }
        public string Name { get; }
        public object Value { get; set; }
    }

    public class PSMemberInfoCollection
    {
        private readonly Dictionary<string, PSPropertyInfo> m_Items = new Dictionary<string, PSPropertyInfo>(StringComparer.OrdinalIgnoreCase);
        internal void Add(PSPropertyInfo info) { m_Items[info.Name] = info; }
        public PSPropertyInfo this[string name] { get { m_Items.TryGetValue(name, out PSPropertyInfo info); return info; } }
    }

    public class PSObject
    {
        public PSMemberInfoCollection Members { get; } = new PSMemberInfoCollection();
        public PSMemberInfoCollection Properties { get { return Members; } }

        internal static PSObject FromJson(JObject json)
        {
            PSObject result = new PSObject();
            foreach (JProperty property in json.Properties())
                result.Members.Add(new PSPropertyInfo(property.Name, ToValue(property.Value)));
            return result;
        }

        private static object ToValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Null: return null;
                case JTokenType.Array: return token.Select(ToValue).ToArray();
                case JTokenType.Object:
                    JToken date = token["$date"];
                    return date != null ? (object)DateTime.Parse((string)date, Globalization.CultureInfo.InvariantCulture, Globalization.DateTimeStyles.RoundtripKind) : token.ToString();
                default: return ((JValue)token).Value;
            }
        }
    }
}

namespace System.Management.Automation.Runspaces
{
    public enum AuthenticationMechanism { Default, Basic }

    public enum RunspaceState { BeforeOpen, Opening, Opened, Closed, Closing, Broken }

    public class RunspaceStateInfo
    {
        public RunspaceState State { get; internal set; }
    }

    public class WSManConnectionInfo
    {
        public WSManConnectionInfo(Uri uri, string shellUri, PSCredential credential)
        {
            ConnectionUri = uri;
            ShellUri = shellUri;
            Credential = credential;
        }
        public Uri ConnectionUri { get; }
        public string ShellUri { get; }
        public PSCredential Credential { get; }
        public AuthenticationMechanism AuthenticationMechanism { get; set; }
        public int MaximumConnectionRedirectionCount { get; set; }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(WSManConnectionInfo connectionInfo)
        {
            return new Runspace(connectionInfo);
        }
    }

    public class Runspace : IDisposable
    {
        private readonly WSManConnectionInfo m_ConnectionInfo;
        private HttpClient m_Client;

        internal Runspace(WSManConnectionInfo connectionInfo)
        {
            m_ConnectionInfo = connectionInfo;
        }

        public RunspaceStateInfo RunspaceStateInfo { get; } = new RunspaceStateInfo();

        /// <summary>Authenticates against the connection URI: an empty pipeline that the server must accept.</summary>
        public void Open()
        {
            RunspaceStateInfo.State = RunspaceState.Opening;
            m_Client = new HttpClient();
            string credential = m_ConnectionInfo.Credential.UserName + ":" + m_ConnectionInfo.Credential.GetPlainPassword();
            m_Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(credential)));
            try
            {
                Send(new JArray());
            }
            catch
            {
                RunspaceStateInfo.State = RunspaceState.Broken;
                throw;
            }
            RunspaceStateInfo.State = RunspaceState.Opened;
        }

        internal JArray Send(JArray commands)
        {
            StringContent content = new StringContent(new JObject(new JProperty("commands", commands)).ToString(), Encoding.UTF8, "application/json");
            HttpResponseMessage response = m_Client.PostAsync(m_ConnectionInfo.ConnectionUri, content).Result;
            string body = response.Content.ReadAsStringAsync().Result;
            if (!response.IsSuccessStatusCode)
                throw new RemoteException("Connecting to remote server " + m_ConnectionInfo.ConnectionUri.Host + " failed with the following error message : " + body);
            return JArray.Parse(body);
        }

        public Pipeline CreatePipeline()
        {
            if (RunspaceStateInfo.State != RunspaceState.Opened)
                throw new InvalidOperationException("The runspace is not open.");
            return new Pipeline(this);
        }

        public void Close()
        {
            if (m_Client != null)
                m_Client.Dispose();
            m_Client = null;
            RunspaceStateInfo.State = RunspaceState.Closed;
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class RemoteException : Exception
    {
        public RemoteException(string message) : base(message) { }
    }

    public class CommandParameterCollection : List<KeyValuePair<string, object>>
    {
        public void Add(string name, object value) { Add(new KeyValuePair<string, object>(name, value)); }
    }

    public class Command
    {
        public Command(string command) { CommandText = command; }
        public string CommandText { get; }
        public CommandParameterCollection Parameters { get; } = new CommandParameterCollection();
    }

    public class Pipeline : IDisposable
    {
        private readonly Runspace m_Runspace;

        internal Pipeline(Runspace runspace) { m_Runspace = runspace; }

        public List<Command> Commands { get; } = new List<Command>();

        /// <summary>Runs the commands on the server as one pipeline, each one's output the next one's input.</summary>
        public Collection<PSObject> Invoke()
        {
            JArray commands = new JArray();
            foreach (Command command in Commands)
            {
                JObject parameters = new JObject();
                foreach (KeyValuePair<string, object> parameter in command.Parameters)
                    parameters[parameter.Key] = parameter.Value == null ? JValue.CreateNull() : JToken.FromObject(parameter.Value);
                commands.Add(new JObject(new JProperty("name", command.CommandText), new JProperty("parameters", parameters)));
            }
            return new Collection<PSObject>(m_Runspace.Send(commands).Select(item => PSObject.FromJson((JObject)item)).ToList());
        }

        public void Stop() { }

        public void Dispose() { }
    }
}
