// Stand-in for the cloud storage service: a small HTTPS server on this machine keeping the files and
// folders of one local data folder, with versions, locks, custom metadata, bookmarks, users and the
// sign-in token, answering only the calls the add-in and its client library make.
//   CloudServer --data=<folder> [--cert=<pem> --key=<pem>] [--https=127.0.0.1:443] [--http=127.0.0.1:80]
// Users are read from <data>/.cloudserver/users.json; the server's state is kept in
// <data>/.cloudserver/state.json (the folder is never listed or served).
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http.Features;

var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;
var store = new Store(Path.GetFullPath(config["data"] ?? throw new ArgumentException("--data=<folder> is required")));
builder.WebHost.ConfigureKestrel(k =>
{
    k.Limits.MaxRequestBodySize = null;
    if (config["cert"] != null)
    {
        var cert = X509Certificate2.CreateFromPemFile(config["cert"]!, config["key"]);
        k.Listen(IPEndPoint.Parse(config["https"] ?? "127.0.0.1:443"), o => o.UseHttps(cert));
    }
    k.Listen(IPEndPoint.Parse(config["http"] ?? "127.0.0.1:80"));
});
builder.Services.Configure<FormOptions>(o => o.MultipartBodyLengthLimit = long.MaxValue);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

// Every call but sign-in and the SSO check carries "Authorization: OAUTH oauth_token=<token>, ...".
app.Use(async (context, next) =>
{
    var path = context.Request.Path.Value ?? "";
    if (!path.StartsWith("/puboauth/") && !path.StartsWith("/rest/public/1.0/users/sso/"))
    {
        var match = Regex.Match(context.Request.Headers.Authorization.ToString(), @"oauth_token=([^,\s]+)");
        var user = match.Success ? store.UserOfToken(match.Groups[1].Value) : null;
        if (user == null)
        {
            context.Response.StatusCode = 401;
            await context.Response.WriteAsJsonAsync(new { errorMessage = "Not authorized" });
            return;
        }
        context.Items["user"] = user;
    }
    await next();
});
JsonObject Me(HttpContext c) => (JsonObject)c.Items["user"]!;
IResult Error(int status, string message) => Results.Json(new { errorMessage = message }, statusCode: status);

// Sign-in, step 1: "Authorization: Basic base64(username:password)" gives a one-time code.
app.MapGet("/puboauth/token", (HttpContext c) =>
{
    var header = c.Request.Headers.Authorization.ToString();
    if (!header.StartsWith("Basic ")) return Error(401, "Basic credentials required");
    string credentials;
    try { credentials = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(header[6..].Trim())); }
    catch (FormatException) { return Error(401, "Bad credentials"); }
    var parts = credentials.Split(':', 2);
    var code = parts.Length == 2 ? store.IssueCode(parts[0], parts[1]) : null;
    return code == null ? Error(401, "Incorrect username or password") : Results.Json(new { code });
});
// Sign-in, step 2: form grant_type=authorization_code&code=<code> gives the access token.
app.MapPost("/puboauth/token", async (HttpContext c) =>
{
    var form = await c.Request.ReadFormAsync();
    if (form["grant_type"] != "authorization_code") return Error(400, "Unsupported grant_type");
    var token = store.RedeemCode(form["code"].ToString());
    return token == null ? Error(400, "Invalid or used code") : Results.Json(new { access_token = token, token_type = "bearer", expires_in = -1 });
});
// SSO check (plain http in the add-in): "true" when the user signs in through SSO.
app.MapGet("/rest/public/1.0/users/sso/{username}", (string username) =>
{
    var user = store.FindUser(u => (string?)u["username"] == username);
    return user == null ? Results.Text("Not found", statusCode: 404) : Results.Json(new { sso = (bool?)user["sso"] ?? false });
});

app.MapGet("/api/v2/users", (HttpContext c) => Results.Json(Store.PublicUser(Me(c))));
app.MapGet("/api/v2/users/{id:long}", (long id) =>
{
    var user = store.FindUser(u => (long?)u["id"] == id);
    return user == null ? Error(404, "User not found") : Results.Json(Store.PublicUser(user));
});

app.MapGet("/api/v1/fs/{**path}", (HttpContext c, string? path) =>
{
    var q = c.Request.Query;
    bool Flag(string name, bool fallback) => q.ContainsKey(name) ? q[name] == "true" : fallback;
    int? Number(string name) => int.TryParse(q[name], out var n) ? n : null;
    var result = store.Metadata(path, Flag("list_content", true), Flag("include_hidden", false), Flag("folders_only", false),
        Flag("files_only", false), Number("count"), Number("offset"), q["sort_by"], q["sort_direction"]);
    return result == null ? Error(404, "File or folder not found") : Results.Json(result);
});
app.MapPost("/api/v1/fs/{**path}", async (HttpContext c, string? path) =>
{
    var body = await JsonNode.ParseAsync(c.Request.Body) as JsonObject;
    var action = (string?)body?["action"];
    if (action == "lock")
    {
        var timeout = body!["lock_timeout"] is JsonValue v && v.TryGetValue<int>(out var t) ? t : 3600;
        var (status, token, message) = store.Lock(path, Me(c), timeout);
        return status == 200 ? Results.Json(new Dictionary<string, string> { ["lock_token"] = token!, ["timeout"] = timeout.ToString() }) : Error(status, message!);
    }
    if (action == "unlock")
    {
        var (status, message) = store.Unlock(path, Me(c));
        return status == 200 ? Results.Json(new { }) : Error(status, message!);
    }
    return Error(400, "Unknown action");
});
app.MapGet("/api/v1/fs-content/{**path}", (HttpContext c, string? path) =>
{
    var file = store.LocalFile(path);
    if (file == null || !File.Exists(file)) return Error(404, "File not found");
    c.Response.Headers.LastModified = Store.HttpDate(File.GetLastWriteTimeUtc(file));
    return Results.File(file, "application/octet-stream");
});
// Upload: a multipart form's first file (as WebClient.UploadFile sends it) or the raw body.
app.MapPost("/api/v1/fs-content/{**path}", async (HttpContext c, string? path) =>
{
    Stream content = c.Request.Body;
    if (c.Request.HasFormContentType)
    {
        var form = await c.Request.ReadFormAsync();
        if (form.Files.Count == 0) return Error(400, "No file in the form");
        content = form.Files[0].OpenReadStream();
    }
    var (status, result, message) = await store.Upload(path, Me(c), content);
    if (status != 200) return Error(status, message!);
    c.Response.Headers.LastModified = (string)result!["last_modified"]!;
    return Results.Json(result);
});

app.MapGet("/api/v1/properties/namespace/{name}", (string name) =>
{
    var ns = store.Namespace(name);
    return ns == null ? Error(404, "Namespace not found") : Results.Json(ns);
});
app.MapPost("/api/v1/properties/namespace", async (HttpContext c) =>
{
    var body = await JsonNode.ParseAsync(c.Request.Body) as JsonObject;
    var (status, message) = store.CreateNamespace(body);
    return status == 201 ? Results.StatusCode(201) : Error(status, message!);
});
app.MapPut("/api/v1/fs/ids/file/{groupId}/properties/{ns}", async (HttpContext c, string groupId, string ns) =>
{
    var body = await JsonNode.ParseAsync(c.Request.Body) as JsonObject;
    var (status, message) = store.SetProperties(groupId, ns, body);
    return status == 204 ? Results.NoContent() : Error(status, message!);
});
app.MapGet("/api/v1/fs/ids/file/{groupId}/properties/{ns}", (string groupId, string ns) =>
{
    var (status, result, message) = store.GetProperties(groupId, ns);
    return status == 200 ? Results.Json(result) : Error(status, message!);
});

app.MapPost("/rest/public/1.0/fsi", async (HttpContext c) =>
{
    var body = await JsonNode.ParseAsync(c.Request.Body) as JsonObject;
    var result = store.LockInfo((string?)body?["path"]);
    return result == null ? Error(404, "File not found") : Results.Json(result);
});

app.MapGet("/api/v1/bookmarks", (HttpContext c) => Results.Json(store.Bookmarks(Me(c))));
app.MapPost("/api/v1/bookmarks", async (HttpContext c) =>
{
    var body = await JsonNode.ParseAsync(c.Request.Body) as JsonObject;
    var (status, id, message) = store.AddBookmark(Me(c), (string?)body?["path"]);
    return status == 201 ? Results.Json(new { id }, statusCode: 201) : Error(status, message!);
});
app.MapDelete("/api/v1/bookmarks/{id}", (HttpContext c, string id) =>
    store.DeleteBookmark(Me(c), id) ? Results.NoContent() : Error(404, "Bookmark not found"));

app.Run();

/// <summary>The data folder and the server's state (tokens, file records, namespaces, bookmarks).</summary>
class Store
{
    const string StateFolder = ".cloudserver";
    readonly string root, statePath, usersPath;
    readonly JsonObject state;
    readonly Dictionary<string, (long UserId, DateTime Expires)> codes = new();
    readonly object sync = new();

    public Store(string root)
    {
        this.root = root;
        Directory.CreateDirectory(Path.Combine(root, StateFolder));
        statePath = Path.Combine(root, StateFolder, "state.json");
        usersPath = Path.Combine(root, StateFolder, "users.json");
        state = File.Exists(statePath) ? (JsonObject)JsonNode.Parse(File.ReadAllText(statePath))! : new JsonObject();
        foreach (var key in new[] { "tokens", "files", "namespaces", "bookmarks" })
            state[key] ??= new JsonObject();
    }

    JsonObject Section(string name) => (JsonObject)state[name]!;

    void Save() => File.WriteAllText(statePath, state.ToJsonString());

    public static string HttpDate(DateTime utc) => utc.ToUniversalTime().ToString("r");

    static string NewId() => Guid.NewGuid().ToString("N");

    // ---- users and sign-in ----

    public JsonObject? FindUser(Func<JsonObject, bool> match)
    {
        if (!File.Exists(usersPath)) return null;
        return JsonNode.Parse(File.ReadAllText(usersPath))!.AsArray().OfType<JsonObject>().FirstOrDefault(match);
    }

    public static object PublicUser(JsonObject u) => new
    {
        id = (long)u["id"]!, username = (string?)u["username"], email = (string?)u["email"],
        first_name = (string?)u["first_name"], last_name = (string?)u["last_name"],
    };

    public string? IssueCode(string username, string password)
    {
        var user = FindUser(u => (string?)u["username"] == username && (string?)u["password"] == password);
        if (user == null) return null;
        lock (sync)
        {
            var code = NewId();
            codes[code] = ((long)user["id"]!, DateTime.UtcNow.AddMinutes(10));
            return code;
        }
    }

    public string? RedeemCode(string code)
    {
        lock (sync)
        {
            if (!codes.Remove(code, out var entry) || entry.Expires < DateTime.UtcNow) return null;
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            Section("tokens")[token] = entry.UserId;
            Save();
            return token;
        }
    }

    public JsonObject? UserOfToken(string token)
    {
        long id;
        lock (sync)
        {
            if (Section("tokens")[token] is not JsonValue v) return null;
            id = (long)v;
        }
        return FindUser(u => (long?)u["id"] == id);
    }

    // ---- paths and file records ----

    /// <summary>"/Shared/a.rvt" to the local path; null for a path leaving the folder or into the state folder.</summary>
    public string? LocalFile(string? cloudPath)
    {
        var segments = (cloudPath ?? "").Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (segments.Any(s => s == ".." || s == ".") || (segments.Length > 0 && segments[0] == StateFolder)) return null;
        return Path.Combine(new[] { root }.Concat(segments).ToArray());
    }

    static string CloudPath(string? path) => "/" + string.Join("/", (path ?? "").Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries));

    /// <summary>The record of a file (group id, versions, lock, properties), made on first sight.</summary>
    JsonObject Record(string cloudPath, string local)
    {
        if (Section("files")[cloudPath] is JsonObject record) return record;
        var info = new FileInfo(local);
        record = new JsonObject
        {
            ["group_id"] = NewId(),
            ["versions"] = new JsonArray(new JsonObject
            {
                ["entry_id"] = NewId(), ["size"] = info.Length, ["last_modified"] = HttpDate(info.LastWriteTimeUtc), ["uploaded_by"] = "",
            }),
            ["properties"] = new JsonObject(),
        };
        Section("files")[cloudPath] = record;
        Save();
        return record;
    }

    /// <summary>The lock of a record, dropping it once expired.</summary>
    JsonObject? ActiveLock(JsonObject record)
    {
        if (record["lock"] is not JsonObject l) return null;
        if ((long)l["expires"]! > DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return l;
        record.Remove("lock");
        Save();
        return null;
    }

    JsonObject FileJson(string cloudPath, string local)
    {
        var record = Record(cloudPath, local);
        var versions = record["versions"]!.AsArray();
        var info = new FileInfo(local);
        var activeLock = ActiveLock(record);
        var json = new JsonObject
        {
            ["is_folder"] = false,
            ["name"] = info.Name,
            ["path"] = cloudPath,
            ["size"] = info.Length,
            ["checksum"] = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(local))).ToLowerInvariant(),
            ["entry_id"] = (string?)versions[^1]!["entry_id"],
            ["group_id"] = (string?)record["group_id"],
            ["last_modified"] = HttpDate(info.LastWriteTimeUtc),
            ["uploaded_by"] = (string?)versions[^1]!["uploaded_by"],
            ["num_versions"] = versions.Count,
            ["versions"] = versions.DeepClone(),
            ["locked"] = activeLock != null,
        };
        var owner = activeLock == null ? null : FindUser(u => (long?)u["id"] == (long)activeLock["owner_id"]!);
        if (activeLock != null)
            json["lock_info"] = new JsonObject
            {
                ["owner_id"] = (long)activeLock["owner_id"]!, ["username"] = (string?)owner?["username"],
                ["first_name"] = (string?)owner?["first_name"], ["last_name"] = (string?)owner?["last_name"],
                ["expires"] = HttpDate(DateTimeOffset.FromUnixTimeSeconds((long)activeLock["expires"]!).UtcDateTime),
            };
        return json;
    }

    public JsonObject? Metadata(string? path, bool listContent, bool includeHidden, bool foldersOnly, bool filesOnly,
        int? count, int? offset, string? sortBy, string? sortDirection)
    {
        var local = LocalFile(path);
        var cloudPath = CloudPath(path);
        lock (sync)
        {
            if (local != null && File.Exists(local)) return FileJson(cloudPath, local);
            if (local == null || !Directory.Exists(local)) return null;
            var folder = new JsonObject
            {
                ["is_folder"] = true,
                ["name"] = cloudPath == "/" ? "/" : Path.GetFileName(local),
                ["path"] = cloudPath,
            };
            if (!listContent) return folder;

            var children = new DirectoryInfo(local).EnumerateFileSystemInfos()
                .Where(e => !(cloudPath == "/" && e.Name == StateFolder) && (includeHidden || !e.Name.StartsWith('.')))
                .Where(e => e is DirectoryInfo ? !filesOnly : !foldersOnly);
            Func<FileSystemInfo, object> key = sortBy switch
            {
                "last_modified" => e => e.LastWriteTimeUtc,
                "size" => e => e is FileInfo f ? f.Length : 0L,
                _ => e => e.Name,
            };
            var sorted = sortDirection == "descending" ? children.OrderBy(e => e is FileInfo).ThenByDescending(key) : children.OrderBy(e => e is FileInfo).ThenBy(key);
            var page = sorted.Skip(offset ?? 0).Take(count ?? int.MaxValue).ToList();
            var childPath = cloudPath.TrimEnd('/') + "/";
            folder["folders"] = new JsonArray(page.OfType<DirectoryInfo>()
                .Select(d => (JsonNode)new JsonObject { ["is_folder"] = true, ["name"] = d.Name, ["path"] = childPath + d.Name }).ToArray());
            folder["files"] = new JsonArray(page.OfType<FileInfo>().Select(f => (JsonNode)FileJson(childPath + f.Name, f.FullName)).ToArray());
            folder["total_count"] = page.Count;
            return folder;
        }
    }

    // ---- locks ----

    public (int, string?, string?) Lock(string? path, JsonObject user, int timeout)
    {
        var local = LocalFile(path);
        if (local == null || !File.Exists(local)) return (404, null, "File not found");
        lock (sync)
        {
            var record = Record(CloudPath(path), local);
            var held = ActiveLock(record);
            if (held != null && (long)held["owner_id"]! != (long)user["id"]!) return (409, null, "File is locked by another user");
            var token = (string?)held?["lock_token"] ?? NewId();
            record["lock"] = new JsonObject
            {
                ["owner_id"] = (long)user["id"]!, ["lock_token"] = token,
                ["expires"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + timeout,
            };
            Save();
            return (200, token, null);
        }
    }

    public (int, string?) Unlock(string? path, JsonObject user)
    {
        var local = LocalFile(path);
        if (local == null || !File.Exists(local)) return (404, "File not found");
        lock (sync)
        {
            var record = Record(CloudPath(path), local);
            var held = ActiveLock(record);
            if (held == null) return (409, "File is not locked");
            if ((long)held["owner_id"]! != (long)user["id"]!) return (409, "File is locked by another user");
            record.Remove("lock");
            Save();
            return (200, null);
        }
    }

    public JsonObject? LockInfo(string? path)
    {
        var local = LocalFile(path);
        if (local == null || !File.Exists(local)) return null;
        lock (sync)
        {
            var held = ActiveLock(Record(CloudPath(path), local));
            var owner = held == null ? null : FindUser(u => (long?)u["id"] == (long)held["owner_id"]!);
            var lockJson = new JsonObject { ["isLocked"] = held != null };
            if (held != null)
                lockJson["owner"] = new JsonObject
                {
                    ["username"] = (string?)owner?["username"], ["firstName"] = (string?)owner?["first_name"], ["lastName"] = (string?)owner?["last_name"],
                };
            return new JsonObject { ["path"] = CloudPath(path), ["lock"] = lockJson };
        }
    }

    // ---- content ----

    public async Task<(int, JsonObject?, string?)> Upload(string? path, JsonObject user, Stream content)
    {
        var local = LocalFile(path);
        var cloudPath = CloudPath(path);
        if (local == null || cloudPath == "/" || Directory.Exists(local)) return (400, null, "Not a file path");
        var temp = Path.Combine(root, StateFolder, "upload-" + NewId());
        await using (var output = File.Create(temp))
            await content.CopyToAsync(output);
        lock (sync)
        {
            var held = File.Exists(local) ? ActiveLock(Record(cloudPath, local)) : null;
            if (held != null && (long)held["owner_id"]! != (long)user["id"]!)
            {
                File.Delete(temp);
                return (409, null, "File is locked by another user");
            }
            var isNew = !File.Exists(local);
            Directory.CreateDirectory(Path.GetDirectoryName(local)!);
            File.Move(temp, local, true);
            var info = new FileInfo(local);
            var entryId = NewId();
            var version = new JsonObject
            {
                ["entry_id"] = entryId, ["size"] = info.Length, ["last_modified"] = HttpDate(info.LastWriteTimeUtc), ["uploaded_by"] = (string?)user["username"],
            };
            if (isNew || Section("files")[cloudPath] is not JsonObject record)
            {
                Section("files").Remove(cloudPath);
                record = Record(cloudPath, local);
                record["versions"] = new JsonArray(version);
            }
            else
                record["versions"]!.AsArray().Add(version);
            Save();
            return (200, new JsonObject
            {
                ["path"] = cloudPath, ["entry_id"] = entryId, ["group_id"] = (string?)record["group_id"],
                ["checksum"] = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(local))).ToLowerInvariant(),
                ["last_modified"] = HttpDate(info.LastWriteTimeUtc),
            }, null);
        }
    }

    // ---- custom metadata ----

    public JsonObject? Namespace(string name)
    {
        lock (sync) return Section("namespaces")[name]?.DeepClone() as JsonObject;
    }

    /// <summary>A namespace is {"name","scope","displayName","keys":{key:{"type","priority"}}}.</summary>
    public (int, string?) CreateNamespace(JsonObject? body)
    {
        var name = (string?)body?["name"];
        if (string.IsNullOrEmpty(name) || body!["keys"] is not JsonObject) return (400, "name and keys are required");
        lock (sync)
        {
            if (Section("namespaces").ContainsKey(name)) return (409, "Namespace already exists");
            Section("namespaces")[name] = body.DeepClone();
            Save();
            return (201, null);
        }
    }

    JsonObject? RecordOfGroup(string groupId) =>
        Section("files").Select(p => p.Value as JsonObject).FirstOrDefault(r => (string?)r?["group_id"] == groupId);

    /// <summary>Replaces the file's values in a namespace; keys match the declared ones regardless of case.</summary>
    public (int, string?) SetProperties(string groupId, string ns, JsonObject? body)
    {
        lock (sync)
        {
            if (Section("namespaces")[ns]?["keys"] is not JsonObject keys) return (404, "Namespace not found");
            var record = RecordOfGroup(groupId);
            if (record == null) return (404, "File not found");
            if (body == null) return (400, "Values are required");
            var values = new JsonObject();
            foreach (var (key, value) in body)
            {
                var declared = keys.Select(k => k.Key).FirstOrDefault(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
                if (declared == null) return (400, "Unknown key " + key);
                values[declared] = value?.DeepClone();
            }
            ((JsonObject)record["properties"]!)[ns] = values;
            Save();
            return (204, null);
        }
    }

    public (int, JsonObject?, string?) GetProperties(string groupId, string ns)
    {
        lock (sync)
        {
            if (!Section("namespaces").ContainsKey(ns)) return (404, null, "Namespace not found");
            var record = RecordOfGroup(groupId);
            if (record == null) return (404, null, "File not found");
            var results = new JsonArray();
            if (record["properties"]?[ns] is JsonObject values)
                results.Add(new JsonObject { [ns] = values.DeepClone() });
            return (200, new JsonObject { ["results"] = results }, null);
        }
    }

    // ---- bookmarks ----

    public object Bookmarks(JsonObject user)
    {
        lock (sync)
            return new
            {
                bookmarks = Section("bookmarks").Where(b => (long)b.Value!["user_id"]! == (long)user["id"]!)
                    .Select(b => new { id = b.Key, path = (string?)b.Value!["path"] }).ToList(),
            };
    }

    public (int, string?, string?) AddBookmark(JsonObject user, string? path)
    {
        var local = LocalFile(path);
        if (local == null || !Directory.Exists(local)) return (404, null, "Folder not found");
        lock (sync)
        {
            var id = NewId();
            Section("bookmarks")[id] = new JsonObject { ["user_id"] = (long)user["id"]!, ["path"] = CloudPath(path) };
            Save();
            return (201, id, null);
        }
    }

    public bool DeleteBookmark(JsonObject user, string id)
    {
        lock (sync)
        {
            if (Section("bookmarks")[id] is not JsonObject b || (long)b["user_id"]! != (long)user["id"]!) return false;
            Section("bookmarks").Remove(id);
            Save();
            return true;
        }
    }
}
