// Stand-in for the Microsoft 365 cloud that ExchBGCS talks to: Azure AD sign-in (login.windows.net,
// login.microsoftonline.com), the Office 365 Management Activity API (manage.office.com, manage-gcc.office.com,
// manage.office365.us, protection.apps.mil), Microsoft Graph (graph.microsoft.com) and Exchange Online remote
// PowerShell (ps.outlook.com, in the wire format of stubs/Automation, see stubs/README.md).
// It is an HTTP proxy on a loopback port: the program reaches it through https_proxy, sends "CONNECT host:443",
// and the stand-in ends TLS itself with a certificate for that host from a CA that it makes (or reuses) in the
// folder given with --ca-dir (ca.pem is what the client must trust). It is not the real service: one tenant,
// read from a JSON file, tokens kept in memory, and only the requests ExchBGCS makes.
//
//   dotnet Office365.dll --tenant tenant.json --ca-dir <folder> [--port 0]      prints "listening on <port>"
//
// The tenant file:
// {
//   "domains": ["contoso.onmicrosoft.com"],                 names of the tenant; the first is its id
//   "apps": [{"clientId": "…", "secret": "…"}],             apps registered in it (client credentials)
//   "users": [{"id": "<guid>", "userPrincipalName": "…", "displayName": "…", "mail": "…"}],
//                                                           users with a mail have a mailbox
//   "pageSize": 2,                                          users a Graph page, content blobs a feed page
//   "content": [[{record}, …], …],                          Audit.Exchange blobs, each a list of activity records
//                                                           (Id, RecordType, UserType, Operation, UserId, ObjectId,
//                                                           CreationTime, Parameters [{Name, Value}], LogonType,
//                                                           MailboxOwnerUPN, Item, Folder, …), served as they stand
//   "mailboxAuditLog": [{record}, …]                        Search-MailboxAuditLog results (MailboxOwnerUPN,
//                                                           LastAccessed, Operation, LogonType, ClientIPAddress, …)
// }
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

static class Program
{
    static JsonObject Tenant;
    static X509Certificate2 Ca;
    static readonly ConcurrentDictionary<string, X509Certificate2> HostCertificates = new();
    // access token -> (tenant id, client id, resource)
    static readonly ConcurrentDictionary<string, (string Tenant, string ClientId, string Resource)> Tokens = new();
    static readonly string[] ManagementHosts = { "manage.office.com", "manage-gcc.office.com", "manage.office365.us", "protection.apps.mil" };

    static string TenantId => (string)Tenant["domains"][0];
    static int PageSize => Tenant["pageSize"]?.GetValue<int>() ?? 100;

    static int Main(string[] args)
    {
        string tenantFile = Arg(args, "--tenant"), caDir = Arg(args, "--ca-dir");
        int port = int.Parse(Arg(args, "--port") ?? "0");
        if (tenantFile == null || caDir == null)
        {
            Console.Error.WriteLine("usage: Office365 --tenant <file.json> --ca-dir <folder> [--port N]");
            return 2;
        }
        Tenant = JsonNode.Parse(File.ReadAllText(tenantFile)).AsObject();
        Ca = LoadOrCreateCa(caDir);
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("listening on " + ((IPEndPoint)listener.LocalEndpoint).Port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            _ = Task.Run(() => Serve(client));
        }
    }

    static string Arg(string[] args, string name)
    {
        int i = Array.IndexOf(args, name);
        return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
    }

    // ---- certificates ----

    static X509Certificate2 LoadOrCreateCa(string folder)
    {
        Directory.CreateDirectory(folder);
        string pfx = Path.Combine(folder, "ca.pfx");
        if (File.Exists(pfx))
            return X509CertificateLoader.LoadPkcs12FromFile(pfx, null, X509KeyStorageFlags.Exportable);
        using RSA key = RSA.Create(2048);
        CertificateRequest request = new CertificateRequest("CN=Office365 stand-in CA", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
        X509Certificate2 ca = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
        File.WriteAllBytes(pfx, ca.Export(X509ContentType.Pfx));
        File.WriteAllText(Path.Combine(folder, "ca.pem"), ca.ExportCertificatePem() + "\n");
        return ca;
    }

    static X509Certificate2 CertificateFor(string host) => HostCertificates.GetOrAdd(host, h =>
    {
        using RSA key = RSA.Create(2048);
        CertificateRequest request = new CertificateRequest("CN=" + h, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
        names.AddDnsName(h);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        byte[] serial = RandomNumberGenerator.GetBytes(12);
        serial[0] &= 0x7f;
        using X509Certificate2 leaf = request.Create(Ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), serial);
        return X509CertificateLoader.LoadPkcs12(leaf.CopyWithPrivateKey(key).Export(X509ContentType.Pfx), null);
    });

    // ---- proxy and HTTP ----

    record Request(string Method, string Host, string PathAndQuery, Dictionary<string, string> Headers, string Body)
    {
        public string Path => PathAndQuery.Split('?')[0];
        public string Query(string name) => PathAndQuery.Contains('?')
            ? PathAndQuery[(PathAndQuery.IndexOf('?') + 1)..].Split('&').Select(p => p.Split('=', 2))
                .Where(p => Uri.UnescapeDataString(p[0]).Equals(name, StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "").FirstOrDefault()
            : null;
        public string Header(string name) => Headers.TryGetValue(name.ToLowerInvariant(), out string v) ? v : null;
    }

    record Response(int Status, string Body, string ContentType = "application/json", Dictionary<string, string> Headers = null);

    static void Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                Stream stream = client.GetStream();
                Request connect = ReadRequest(stream, null);
                if (connect == null)
                    return;
                if (connect.Method != "CONNECT")
                {
                    WriteResponse(stream, new Response(405, "only CONNECT is served", "text/plain"));
                    return;
                }
                string host = connect.PathAndQuery.Split(':')[0].ToLowerInvariant();
                byte[] established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                stream.Write(established);
                using SslStream tls = new SslStream(stream, false);
                tls.AuthenticateAsServer(CertificateFor(host), false, false);
                Request request;
                while ((request = ReadRequest(tls, host)) != null)
                {
                    Response response;
                    try { response = Handle(request); }
                    catch (Exception e) { response = new Response(500, JsonError("InternalServerError", e.Message)); }
                    Console.WriteLine($"{request.Method} https://{host}{request.PathAndQuery} -> {response.Status}");
                    WriteResponse(tls, response);
                }
            }
            catch (Exception e) when (e is IOException || e is AuthenticationException || e is SocketException)
            {
            }
        }
    }

    static string ReadLine(Stream stream)
    {
        StringBuilder line = new StringBuilder();
        int b;
        while ((b = stream.ReadByte()) >= 0)
        {
            if (b == '\n')
                return line.ToString().TrimEnd('\r');
            line.Append((char)b);
        }
        return line.Length > 0 ? line.ToString() : null;
    }

    static Request ReadRequest(Stream stream, string host)
    {
        string first = ReadLine(stream);
        if (string.IsNullOrEmpty(first))
            return null;
        string[] parts = first.Split(' ');
        Dictionary<string, string> headers = new Dictionary<string, string>();
        string line;
        while (!string.IsNullOrEmpty(line = ReadLine(stream)))
        {
            int colon = line.IndexOf(':');
            headers[line[..colon].Trim().ToLowerInvariant()] = line[(colon + 1)..].Trim();
        }
        byte[] body = Array.Empty<byte>();
        if (headers.TryGetValue("content-length", out string length) && int.Parse(length) > 0)
        {
            body = new byte[int.Parse(length)];
            stream.ReadExactly(body);
        }
        else if (headers.TryGetValue("transfer-encoding", out string encoding) && encoding.Contains("chunked"))
        {
            MemoryStream chunks = new MemoryStream();
            int size;
            while ((size = Convert.ToInt32(ReadLine(stream).Split(';')[0], 16)) > 0)
            {
                byte[] chunk = new byte[size];
                stream.ReadExactly(chunk);
                chunks.Write(chunk);
                ReadLine(stream);
            }
            ReadLine(stream);
            body = chunks.ToArray();
        }
        string target = parts[1];
        if (target.StartsWith("https://"))
            target = "/" + target.Split('/', 4).ElementAtOrDefault(3);
        return new Request(parts[0], host, target, headers, Encoding.UTF8.GetString(body));
    }

    static void WriteResponse(Stream stream, Response response)
    {
        byte[] body = Encoding.UTF8.GetBytes(response.Body ?? "");
        StringBuilder head = new StringBuilder();
        head.Append($"HTTP/1.1 {response.Status} {ReasonPhrase(response.Status)}\r\n");
        head.Append($"Content-Type: {response.ContentType}; charset=utf-8\r\nContent-Length: {body.Length}\r\n");
        if (response.Headers != null)
            foreach (var header in response.Headers)
                head.Append($"{header.Key}: {header.Value}\r\n");
        head.Append("\r\n");
        stream.Write(Encoding.ASCII.GetBytes(head.ToString()));
        stream.Write(body);
        stream.Flush();
    }

    static string ReasonPhrase(int status) => status switch
    {
        200 => "OK", 400 => "Bad Request", 401 => "Unauthorized", 403 => "Forbidden", 404 => "Not Found", 405 => "Method Not Allowed", _ => "Internal Server Error"
    };

    static string JsonError(string code, string message) =>
        new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } }.ToJsonString();

    // ---- services ----

    static Response Handle(Request request)
    {
        if (request.Host is "login.windows.net" or "login.microsoftonline.com" or "login.microsoft.com")
            return SignIn(request);
        if (ManagementHosts.Contains(request.Host))
            return ManagementActivity(request);
        if (request.Host == "graph.microsoft.com")
            return Graph(request);
        if (request.Host == "ps.outlook.com" || request.Host == "outlook.office365.com")
            return RemotePowerShell(request);
        return new Response(404, JsonError("NotFound", "no such host here: " + request.Host));
    }

    static bool IsTenant(string name) => Tenant["domains"].AsArray().Any(d => string.Equals((string)d, name, StringComparison.OrdinalIgnoreCase));

    static Response SignInError(int status, string error, string code, string description) =>
        new Response(status, new JsonObject
        {
            ["error"] = error,
            ["error_description"] = $"AADSTS{code}: {description}\r\nTrace ID: {Guid.NewGuid()}\r\nCorrelation ID: {Guid.NewGuid()}\r\nTimestamp: {DateTime.UtcNow:yyyy-MM-dd HH:mm:ssZ}",
            ["error_codes"] = new JsonArray(int.Parse(code)),
            ["timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ssZ"),
            ["trace_id"] = Guid.NewGuid().ToString(),
            ["correlation_id"] = Guid.NewGuid().ToString(),
        }.ToJsonString());

    static Response SignIn(Request request)
    {
        string[] segments = request.Path.Trim('/').Split('/');
        if (request.Path.EndsWith("/discovery/instance"))
        {
            string authority = request.Query("authorization_endpoint") ?? "";
            string host = new Uri(authority).Host;
            return new Response(200, new JsonObject
            {
                ["tenant_discovery_endpoint"] = authority.Replace("/oauth2/authorize", "/.well-known/openid-configuration"),
                ["api-version"] = "1.1",
                ["metadata"] = new JsonArray(new JsonObject
                {
                    ["preferred_network"] = host,
                    ["preferred_cache"] = host,
                    ["aliases"] = new JsonArray(host),
                }),
            }.ToJsonString());
        }
        if (segments.Length == 3 && segments[1] == "oauth2" && segments[2] == "token" && request.Method == "POST")
        {
            Dictionary<string, string> form = request.Body.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                .ToDictionary(p => Uri.UnescapeDataString(p[0].Replace('+', ' ')), p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "");
            string tenant = segments[0];
            if (!IsTenant(tenant))
                return SignInError(400, "invalid_request", "90002", $"Tenant '{tenant}' not found. Check to make sure you have the correct tenant ID and are signing into the correct cloud.");
            if (form.GetValueOrDefault("grant_type") != "client_credentials")
                return SignInError(400, "unsupported_grant_type", "70003", "The app requested an unsupported grant type.");
            string clientId = form.GetValueOrDefault("client_id") ?? "";
            JsonNode app = Tenant["apps"].AsArray().FirstOrDefault(a => (string)a["clientId"] == clientId);
            if (app == null)
                return SignInError(400, "unauthorized_client", "700016", $"Application with identifier '{clientId}' was not found in the directory '{tenant}'.");
            if ((string)app["secret"] != form.GetValueOrDefault("client_secret"))
                return SignInError(401, "invalid_client", "7000215", "Invalid client secret provided. Ensure the secret being sent in the request is the client secret value, not the client secret ID, for a secret added to app '" + clientId + "'.");
            string resource = (form.GetValueOrDefault("resource") ?? "").TrimEnd('/');
            string token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            Tokens[token] = (TenantId, clientId, resource);
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return new Response(200, new JsonObject
            {
                ["token_type"] = "Bearer",
                ["expires_in"] = "3599",
                ["ext_expires_in"] = "3599",
                ["expires_on"] = (now + 3599).ToString(),
                ["not_before"] = now.ToString(),
                ["resource"] = form.GetValueOrDefault("resource"),
                ["access_token"] = token,
            }.ToJsonString());
        }
        return new Response(404, JsonError("NotFound", "not served here: " + request.Path));
    }

    /// <summary>The token behind "Bearer …", when it was issued for this tenant and resource.</summary>
    static bool Authorized(string authorization, string resource, out string clientId)
    {
        clientId = null;
        if (authorization == null || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            return false;
        if (!Tokens.TryGetValue(authorization[7..].Trim(), out var token) || token.Resource != resource)
            return false;
        clientId = token.ClientId;
        return true;
    }

    static Response ManagementActivity(Request request)
    {
        string[] segments = request.Path.Trim('/').Split('/');   // api v1.0 {tenant} activity feed …
        if (segments.Length < 6 || segments[0] != "api" || !IsTenant(segments[2]))
            return new Response(404, JsonError("AF20022", "No tenant or path found here."));
        if (!Authorized(request.Header("authorization"), "https://" + request.Host, out _))
            return new Response(401, JsonError("AF10001", "The permission set () sent in the request does not include the expected permission."));
        JsonArray blobs = Tenant["content"]?.AsArray() ?? new JsonArray();
        string baseUri = $"https://{request.Host}/api/v1.0/{segments[2]}/activity/feed";
        if (request.Path.EndsWith("/subscriptions/content"))
        {
            if (request.Query("contentType") != "Audit.Exchange")
                return new Response(400, JsonError("AF20050", "The content type is not Audit.Exchange, the only one served here."));
            int page = int.Parse(request.Query("nextPage") ?? "0");
            JsonArray list = new JsonArray();
            for (int i = page * PageSize; i < Math.Min(blobs.Count, (page + 1) * PageSize); i++)
                list.Add(new JsonObject
                {
                    ["contentType"] = "Audit.Exchange",
                    ["contentId"] = "blob" + i,
                    ["contentUri"] = baseUri + "/audit/blob" + i,
                    ["contentCreated"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                    ["contentExpiration"] = DateTime.UtcNow.AddDays(7).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                });
            Dictionary<string, string> headers = new Dictionary<string, string>();
            if ((page + 1) * PageSize < blobs.Count)
                headers["NextPageUri"] = $"{baseUri}/subscriptions/content?contentType=Audit.Exchange&PublisherIdentifier={segments[2]}&nextPage={page + 1}";
            return new Response(200, list.ToJsonString(), Headers: headers);
        }
        if (segments[^2] == "audit" && segments[^1].StartsWith("blob") && int.TryParse(segments[^1][4..], out int blob) && blob < blobs.Count)
            return new Response(200, blobs[blob].ToJsonString());
        return new Response(404, JsonError("AF20051", "Content requested with the key " + segments[^1] + " has already expired or does not exist."));
    }

    static Response Graph(Request request)
    {
        if (!Authorized(request.Header("authorization"), "https://graph.microsoft.com", out _))
            return new Response(401, JsonError("InvalidAuthenticationToken", "Access token validation failure. Invalid audience."));
        if (request.Path != "/v1.0/users")
            return new Response(404, JsonError("Request_ResourceNotFound", "Resource not found here: " + request.Path));
        JsonArray users = Tenant["users"]?.AsArray() ?? new JsonArray();
        int skip = int.Parse(request.Query("$skiptoken") ?? "0");
        JsonObject page = new JsonObject
        {
            ["@odata.context"] = "https://graph.microsoft.com/v1.0/$metadata#users",
            ["value"] = new JsonArray(users.Skip(skip).Take(PageSize).Select(u => (JsonNode)new JsonObject
            {
                ["id"] = (string)u["id"],
                ["displayName"] = (string)u["displayName"],
                ["mail"] = (string)u["mail"],
                ["userPrincipalName"] = (string)u["userPrincipalName"],
            }).ToArray()),
        };
        if (skip + PageSize < users.Count)
            page["@odata.nextLink"] = "https://graph.microsoft.com/v1.0/users?$skiptoken=" + (skip + PageSize);
        return new Response(200, page.ToJsonString());
    }

    // ---- Exchange Online remote PowerShell ----

    static Response RemotePowerShell(Request request)
    {
        string authorization = request.Header("authorization") ?? "";
        string[] credential = authorization.StartsWith("Basic ")
            ? Encoding.UTF8.GetString(Convert.FromBase64String(authorization[6..].Trim())).Split(':', 2)
            : new[] { "", "" };
        string[] user = credential[0].Split('@', 2);
        if (credential.Length < 2 || user.Length < 2 || !IsTenant(user[1])
            || !Authorized(credential[1], "https://outlook.office365.com", out string clientId) || clientId != user[0])
            return new Response(401, "Connecting to remote server ps.outlook.com failed with the following error message : Access is denied.", "text/plain");
        JsonArray commands = JsonNode.Parse(request.Body)["commands"].AsArray();
        List<JsonObject> pipeline = null;
        foreach (JsonNode command in commands)
        {
            JsonObject parameters = command["parameters"]?.AsObject() ?? new JsonObject();
            string name = (string)command["name"];
            pipeline = name switch
            {
                "Get-Mailbox" => Limit(Mailboxes(), parameters),
                "Select-Object" => SelectObject(pipeline ?? new List<JsonObject>(), parameters),
                "Search-MailboxAuditLog" => Limit(SearchMailboxAuditLog(pipeline ?? Mailboxes(), parameters), parameters),
                _ => null,
            };
            if (pipeline == null)
                return new Response(400, $"The term '{name}' is not recognized as the name of a cmdlet.", "text/plain");
        }
        return new Response(200, new JsonArray((pipeline ?? new List<JsonObject>()).Select(o => (JsonNode)o).ToArray()).ToJsonString());
    }

    static List<JsonObject> Mailboxes() => (Tenant["users"]?.AsArray() ?? new JsonArray())
        .Where(u => !string.IsNullOrEmpty((string)u["mail"]))
        .Select(u => new JsonObject
        {
            ["Identity"] = (string)u["displayName"],
            ["Name"] = (string)u["displayName"],
            ["DisplayName"] = (string)u["displayName"],
            ["Alias"] = ((string)u["mail"]).Split('@')[0],
            ["PrimarySmtpAddress"] = (string)u["mail"],
            ["UserPrincipalName"] = (string)u["userPrincipalName"],
            ["ExternalDirectoryObjectId"] = (string)u["id"],
        }).ToList();

    static List<JsonObject> Limit(List<JsonObject> objects, JsonObject parameters)
    {
        string size = parameters["ResultSize"]?.ToString();
        return size == null || size.Equals("unlimited", StringComparison.OrdinalIgnoreCase) ? objects : objects.Take(int.Parse(size)).ToList();
    }

    static List<JsonObject> SelectObject(List<JsonObject> input, JsonObject parameters)
    {
        JsonNode property = parameters["Property"];
        string[] names = property is JsonArray array ? array.Select(n => (string)n).ToArray() : new[] { (string)property };
        return input.Select(o => new JsonObject(names.Select(n => new KeyValuePair<string, JsonNode>(
            o.FirstOrDefault(p => p.Key.Equals(n, StringComparison.OrdinalIgnoreCase)).Key ?? n,
            o.FirstOrDefault(p => p.Key.Equals(n, StringComparison.OrdinalIgnoreCase)).Value?.DeepClone())))).ToList();
    }

    static string[] StringList(JsonNode node) => node == null ? null : node is JsonArray array ? array.Select(n => (string)n).ToArray() : ((string)node).Split(',');

    static DateTime? Date(JsonNode node) => node == null ? null
        : DateTime.Parse(node.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);

    // every record of Search-MailboxAuditLog has these, null where they do not apply
    static readonly string[] AuditLogProperties = { "MailboxOwnerUPN", "MailboxResolvedOwnerName", "LogonUserDisplayName", "Operation", "OperationResult",
        "LogonType", "LastAccessed", "ClientIPAddress", "ClientInfoString", "ClientProcessName", "ItemSubject", "FolderPathName", "DestFolderPathName",
        "SourceItemSubjectsList", "SourceItemFolderPathNamesList", "DestMailboxOwnerUPN", "SendAsUserSmtp", "SendOnBehalfOfUserSmtp" };

    /// <summary>Audit records of each mailbox piped in, by logon type, operation and time, as dates.</summary>
    static List<JsonObject> SearchMailboxAuditLog(List<JsonObject> mailboxes, JsonObject parameters)
    {
        string[] logonTypes = StringList(parameters["LogonTypes"]), operations = StringList(parameters["Operations"]);
        DateTime? start = Date(parameters["StartDate"]), end = Date(parameters["EndDate"]);
        HashSet<string> owners = mailboxes.Select(m => (string)m["UserPrincipalName"]).ToHashSet(StringComparer.OrdinalIgnoreCase);
        List<JsonObject> result = new List<JsonObject>();
        foreach (JsonNode node in Tenant["mailboxAuditLog"]?.AsArray() ?? new JsonArray())
        {
            JsonObject record = node.DeepClone().AsObject();
            foreach (string property in AuditLogProperties)
                if (!record.ContainsKey(property))
                    record[property] = null;
            DateTime when = DateTime.Parse((string)record["LastAccessed"], CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
            if (!owners.Contains((string)record["MailboxOwnerUPN"])
                || (logonTypes != null && !logonTypes.Contains((string)record["LogonType"], StringComparer.OrdinalIgnoreCase))
                || (operations != null && !operations.Contains((string)record["Operation"], StringComparer.OrdinalIgnoreCase))
                || (start != null && when < start) || (end != null && when > end))
                continue;
            record["LastAccessed"] = new JsonObject { ["$date"] = when.ToString("o", CultureInfo.InvariantCulture) };
            result.Add(record);
        }
        return result;
    }
}
