// Backend stand-in: the auth and API paths the service's API clients call, served from data.json, and an MQTT broker for push notifications.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Backend;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using static Backend.Store;

string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : fallback;

var store = new Store(Env("BACKEND_DATA", Path.Combine(AppContext.BaseDirectory, "data.json")));
var certDir = Env("BACKEND_CERT_DIR", "/etc/calsatra-backend");
using var cert = X509Certificate2.CreateFromPemFile(Path.Combine(certDir, "backend.crt"), Path.Combine(certDir, "backend.key"));
var httpsPort = int.Parse(Env("BACKEND_HTTPS_PORT", Environment.UserName == "root" ? "443" : "8443"));
var mqttPort = int.Parse(Env("BACKEND_MQTT_PORT", "8883"));
void Log(string line) => Console.WriteLine($"{DateTime.UtcNow:HH:mm:ss} {line}");

// The broker: TLS with the same certificate; logins are the ones handed out by POST /v1/notifications/tokens.
var broker = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder()
    .WithoutDefaultEndpoint()
    .WithEncryptedEndpoint()
    .WithEncryptedEndpointPort(mqttPort)
    .WithEncryptionCertificate(cert)
    .Build());
broker.ValidatingConnectionAsync += async e =>
{
    await store.Gate.WaitAsync();
    try { e.ReasonCode = e.UserName != null && store.BrokerLogins.GetValueOrDefault(e.UserName) == e.Password ? MqttConnectReasonCode.Success : MqttConnectReasonCode.BadUserNameOrPassword; }
    finally { store.Gate.Release(); }
    Log($"mqtt connect {e.ClientId} as {e.UserName}: {e.ReasonCode}");
};
broker.InterceptingPublishAsync += e =>
{
    Log($"mqtt {e.ClientId} -> {e.ApplicationMessage.Topic}: {e.ApplicationMessage.ConvertPayloadToString()}");
    return Task.CompletedTask;
};
await broker.StartAsync();

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders().AddSimpleConsole().SetMinimumLevel(LogLevel.Warning);
// The VPN servers' side of the ValsaLia tunnels: each server's client address (127.x.y.2, on loopback)
// has the server's own tunnel address (last byte 1) answer on port 4444.
var tunnelClientIps = store.Orgs.SelectMany(o => Items(o, "gateways")).SelectMany(g => Items(g, "servers"))
    .Select(s => Str(s, "valsalia_local_ip")).Where(ip => ip != null).Distinct().ToList();
string TunnelServerIp(string clientIp) => clientIp[..(clientIp.LastIndexOf('.') + 1)] + "1";
builder.WebHost.ConfigureKestrel(k =>
{
    k.ListenAnyIP(httpsPort, l => l.UseHttps(cert));
    foreach (var ip in tunnelClientIps) k.Listen(System.Net.IPAddress.Parse(TunnelServerIp(ip)), 4444);
});
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower);
var app = builder.Build();
// Requests are handled one at a time, so the store needs no other locking.
app.Use(async (ctx, next) =>
{
    await store.Gate.WaitAsync();
    try { await next(ctx); } finally { store.Gate.Release(); }
    Log($"{ctx.Request.Method} {ctx.Request.Host}{ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
});
Log($"backend stand-in: https on {httpsPort}, mqtts on {mqttPort}, tunnel servers {string.Join(", ", tunnelClientIps.Select(TunnelServerIp))} on 4444, data {store.Orgs.Count()} organisation(s)");

IResult Error(int status, int code, string message, params (string Key, string Value)[] extra)
{
    var body = new JsonObject { ["code"] = code, ["message"] = message };
    foreach (var (key, value) in extra) body[key] = value;
    return Results.Json(body, statusCode: status);
}

// Cacheable answers carry Date and Expires: the clients read their lifetime from the two.
IResult Cached(HttpContext ctx, object body)
{
    var now = DateTimeOffset.UtcNow;
    ctx.Response.Headers.Date = now.ToString("R");
    ctx.Response.Headers.Expires = now.AddSeconds(store.CacheSeconds).ToString("R");
    return Results.Json(body);
}

Session S(HttpContext ctx) => (Session)ctx.Items["session"];
string Device(HttpContext ctx) => ctx.Request.Headers["X-Device-Identifier"].ToString();
JsonObject Mfa(JsonObject user) => user["mfa"] as JsonObject ?? (JsonObject)(user["mfa"] = new JsonObject());
IResult Tokens(Session s) => Results.Json(new { token = s.Token, refresh_token = s.RefreshToken, uid = Str(s.User, "uid") });
IResult Empty() => Results.NoContent();

// Signs a user in once password or single sign-on has passed: member state, MFA, device limit.
IResult Admit(JsonObject org, JsonObject user, string deviceId, bool mfaPassed)
{
    switch (Str(user, "status") ?? "active")
    {
        case "suspended": return Error(403, 1020, "Member is suspended");
        case "invited": return Error(403, 1149, "Unable to login invited members");
        case "inactive": return Error(403, 1019, "Unable to login inactive members");
    }

    var mfa = Mfa(user);
    if (!mfaPassed && (mfa["totp_secret"] != null || mfa["sms"] != null))
    {
        var mfaToken = NewSecret();
        store.MfaTokens[mfaToken] = (org, user, deviceId);
        return Error(401, 1040, "Two-factor authentication required", ("2fa_token", mfaToken));
    }

    if (!mfaPassed && Bool(org["settings"]?["two_factor_auth"]?["is_enforced"]))
    {
        return Error(403, 1042, "Two-factor authentication not configured",
            ("2fa_setup_token", store.NewSession(org, user, deviceId, setupOnly: true).Token));
    }

    if (store.DeviceLimitReached(org, user, deviceId)) return Error(403, 1170, "Device limit reached");
    var session = store.NewSession(org, user, deviceId);
    Log($"signed in {Str(user, "email")} ({Str(org, "identifier")}) on device '{deviceId}'");
    return Tokens(session);
}

JsonArray MfaConfiguration(JsonObject user)
{
    var mfa = Mfa(user);
    var phone = Str(mfa["sms"], "phone_no");
    return new JsonArray(
        new JsonObject { ["enabled"] = mfa["totp_secret"] != null, ["method"] = "totp", ["configuration"] = new JsonObject() },
        new JsonObject
        {
            ["enabled"] = phone != null, ["method"] = "sms",
            ["configuration"] = new JsonObject { ["phone_no"] = phone == null ? null : new string('*', Math.Max(0, phone.Length - 3)) + phone[^Math.Min(3, phone.Length)..] },
        });
}

JsonArray RecoveryCodes(JsonObject user)
{
    var codes = Enumerable.Range(0, 8).Select(_ => Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).ToLowerInvariant()).ToArray();
    Mfa(user)["recovery_codes"] = new JsonArray(codes.Select(c => (JsonNode)c).ToArray());
    return new JsonArray(codes.Select(c => (JsonNode)new JsonObject { ["code"] = c }).ToArray());
}

IEnumerable<JsonObject> Gateways(Session s) =>
    Items(s.Org, "gateways").Where(g => Bool(g["shared"]) || s.User["gateways"] is not JsonArray allowed
        || allowed.Any(a => a?.ToString() == Str(g, "identifier")));

// One connection bundle of the tree the gateways deserializer walks: its servers grouped by technology.
JsonObject Bundle(JsonObject g) => new()
{
    ["id"] = (int?)g["id"], ["identifier"] = Str(g, "identifier"), ["name"] = Str(g, "name"), ["type"] = "connection",
    ["smart_access_enabled"] = Bool(g["smart_access_enabled"]), ["bundles"] = new JsonArray(),
    ["technologies"] = new JsonArray(Items(g, "servers")
        .SelectMany(server => (server["technologies"] as JsonArray ?? new JsonArray()).Select(t => (Tech: t!.ToString(), Server: server)))
        .GroupBy(x => x.Tech)
        .Select(t => (JsonNode)new JsonObject
        {
            ["identifier"] = t.Key,
            ["ips"] = new JsonArray(t.Select(x => (JsonNode)new JsonObject
            {
                ["address"] = Str(x.Server, "ip"), ["hostname"] = Str(x.Server, "hostname"),
                ["server_key"] = t.Key == "valsalia" ? Str(x.Server, "server_key") : null,
                ["valsalia_local_ip"] = t.Key == "valsalia" ? Str(x.Server, "valsalia_local_ip") : null,
                ["location"] = new JsonObject { ["latitude"] = (double?)x.Server["latitude"], ["longitude"] = (double?)x.Server["longitude"] },
                ["technology_tunnel_cidrs"] = new JsonArray((x.Server["tunnel_cidrs"] as JsonArray ?? new JsonArray()).Select(c =>
                {
                    var parts = c!.ToString().Split('/');
                    var b = System.Net.IPAddress.Parse(parts[0]).GetAddressBytes();
                    return (JsonNode)new JsonObject
                    {
                        ["address"] = new JsonObject { ["byte_1"] = b[0], ["byte_2"] = b[1], ["byte_3"] = b[2], ["byte_4"] = b[3] },
                        ["mask_length"] = int.Parse(parts[1]),
                    };
                }).ToArray()),
            }).ToArray()),
        }).ToArray()),
};

JsonObject Group(int id, string identifier, string name, IEnumerable<JsonObject> children) => new()
{
    ["id"] = id, ["identifier"] = identifier, ["name"] = name, ["type"] = "group", ["smart_access_enabled"] = false,
    ["technologies"] = new JsonArray(), ["bundles"] = new JsonArray(children.Select(c => (JsonNode)c).ToArray()),
};

// Requests without a valid access token get 401, which has the clients renew their tokens once.
var open = app.MapGroup("");
var api = app.MapGroup("").AddEndpointFilter(async (fc, next) =>
{
    var ctx = fc.HttpContext;
    var header = ctx.Request.Headers.Authorization.ToString();
    var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : ctx.Request.Headers["X-Mfa-Setup-Token"].ToString();
    var session = store.ByToken(token, allowSetupOnly: ctx.Request.Path.StartsWithSegments("/v1/users/current/2fa"));
    if (session == null) return Error(401, 1041, "Unauthorized");
    ctx.Items["session"] = session;
    return await next(fc);
});

// Sign-in (auth host): password, second factor, renewal, sign-out, single sign-on.
open.MapPost("/v1/tokens", async (HttpContext ctx) =>
{
    var form = await ctx.Request.ReadFormAsync();
    if (form.ContainsKey("2fa_token"))
    {
        if (!store.MfaTokens.TryGetValue(form["2fa_token"].ToString(), out var pending)) return Error(400, 1008, "Invalid two-factor token");
        var mfa = Mfa(pending.User);
        var code = form["code"].ToString().Trim();
        var recovery = mfa["recovery_codes"] as JsonArray;
        var passed = form["method"].ToString() switch
        {
            "totp" => TotpValid(Str(mfa, "totp_secret"), code),
            "sms" => mfa["sms"] != null && code == Str(mfa["sms"], "code"),
            "recovery" => recovery?.FirstOrDefault(c => c?.ToString() == code) is { } used && recovery.Remove(used),
            _ => false,
        };
        if (!passed) return form["method"] == "recovery" ? Error(400, 1039, "Invalid recovery code") : Error(400, 1007, "Invalid two-factor code");
        store.MfaTokens.Remove(form["2fa_token"].ToString());
        return Admit(pending.Org, pending.User, pending.DeviceId, mfaPassed: true);
    }

    var org = store.Org(form["organization"]);
    if (org == null) return Error(404, 1001, "Organization not found");
    if (!(org["authentication_methods"] as JsonArray ?? new JsonArray()).Any(m => m?.ToString() == "email_password")) return Error(400, 1010, "Authentication method disabled");
    var user = User(org, form["email"]);
    return user == null || Str(user, "password") != form["password"].ToString()
        ? Error(401, 1002, "Invalid email or password")
        : Admit(org, user, Device(ctx), mfaPassed: false);
});

open.MapPost("/v1/tokens/refresh", async (HttpContext ctx) =>
    store.Refresh((await ctx.Request.ReadFormAsync())["refresh_token"]) is { } s ? Tokens(s) : Error(401, 1041, "Invalid refresh token"));

api.MapDelete("/v1/tokens", (HttpContext ctx) =>
{
    store.Sessions.Remove(S(ctx).Token);
    Log($"signed out {Str(S(ctx).User, "email")}");
    return Empty();
});

open.MapPost("/v2/oauth", async (HttpContext ctx) =>
{
    var form = await ctx.Request.ReadFormAsync();
    var org = store.Org(form["organization_identifier"]);
    if (org == null) return Error(404, 1001, "Organization not found");
    if (!(org["authentication_methods"] as JsonArray ?? new JsonArray()).Any(m => m?.ToString() == form["method"])) return Error(400, 1010, "Authentication method disabled");
    var id = NewSecret();
    store.OAuthSessions[id] = (org, form["challenge"].ToString());
    return Results.Json(new { login_url = $"https://{ctx.Request.Host}/v2/oauth/login?session={id}" });
});

// The provider's sign-in page: names a member by e-mail and shows the exchange token the app then gets.
open.MapGet("/v2/oauth/login", (string session, string email) =>
{
    if (!store.OAuthSessions.TryGetValue(session ?? "", out var pending)) return Results.Text("Unknown sign-in session.\n", statusCode: 404);
    if (User(pending.Org, email) is not { } user) return Results.Text($"Add &email=<member e-mail> to sign in as a member of {Str(pending.Org, "name")}.\n", statusCode: 400);
    var exchangeToken = NewSecret();
    store.OAuthSessions.Remove(session);
    store.ExchangeTokens[exchangeToken] = (pending.Org, user, pending.Challenge);
    return Results.Text(exchangeToken + "\n");
});

open.MapPost("/v2/oauth/exchange", async (HttpContext ctx) =>
{
    var form = await ctx.Request.ReadFormAsync();
    if (!store.ExchangeTokens.Remove(form["exchange_token"].ToString(), out var pending)) return Error(400, 1030, "Provider authentication failed");
    try
    {
        var challenge = Convert.ToBase64String(SHA256.HashData(Convert.FromBase64String(form["verifier"].ToString())));
        return challenge == pending.Challenge ? Admit(pending.Org, pending.User, Device(ctx), mfaPassed: true) : Error(400, 1030, "Provider authentication failed");
    }
    catch (FormatException)
    {
        return Error(400, 1030, "Provider authentication failed");
    }
});

open.MapGet("/v1/2fa/configuration/{mfaToken}", (string mfaToken) =>
    store.MfaTokens.TryGetValue(mfaToken, out var pending) ? Results.Json(MfaConfiguration(pending.User)) : Error(400, 1008, "Invalid two-factor token"));

open.MapPost("/v1/2fa/sms", async (HttpContext ctx) =>
{
    if (!store.MfaTokens.TryGetValue((await ctx.Request.ReadFormAsync())["2fa_token"].ToString(), out var pending)) return Error(400, 1008, "Invalid two-factor token");
    var sms = Mfa(pending.User)["sms"];
    if (sms == null) return Error(400, 1036, "SMS authentication is not active");
    Log($"SMS to {Str(sms, "phone_no")}: code {Str(sms, "code")}");
    return Empty();
});

open.MapGet("/v1/authentication-methods", (string organization) =>
    store.Org(organization) is { } org
        ? Results.Json((org["authentication_methods"] as JsonArray ?? new JsonArray()).Select(m => new { method = m!.ToString() }))
        : Error(404, 1001, "Organization not found"));

// App and device (API host).
open.MapGet("/v1/app-versions/status", (HttpContext ctx) =>
{
    var versions = store.Data["app_versions"];
    var match = Regex.Match(ctx.Request.Headers.UserAgent.ToString(), @"CalsaTra/(\d+(\.\d+){1,3})");
    var client = match.Success ? Version.Parse(match.Groups[1].Value) : null;
    var status = client == null ? "supported"
        : client < Version.Parse(Str(versions, "minimum") ?? "0.0") ? "critical"
        : client < Version.Parse(Str(versions, "recommended") ?? "0.0") ? "warning"
        : "supported";
    return Cached(ctx, new { status, supported_version = Str(versions, "minimum") });
});

open.MapGet("/v1/enabled-features/public", (HttpContext ctx) => Cached(ctx, store.Data["feature_flags"]?["public"] ?? new JsonArray()));
api.MapGet("/v1/enabled-features/private", (HttpContext ctx) => Cached(ctx, S(ctx).Org["feature_flags"] ?? new JsonArray()));

open.MapGet("/v1/ip/insights", (HttpContext ctx) =>
{
    var insight = store.Data["ip_insight"]!.DeepClone().AsObject();
    insight["ip"] ??= ctx.Connection.RemoteIpAddress?.MapToIPv4().ToString();
    insight["protected"] = false;
    return Cached(ctx, insight);
});

api.MapGet("/v1/open-connections/locations", (HttpContext ctx, string server_ip) =>
{
    var server = Gateways(S(ctx)).SelectMany(g => Items(g, "servers")).FirstOrDefault(s => Str(s, "ip") == server_ip);
    return server == null
        ? Error(404, 301005, "Location could not be determined")
        : Cached(ctx, new
        {
            ip = server_ip, country = Str(server, "country"), country_code = Str(server, "country_code"), @protected = true,
            latitude = (double?)server["latitude"], longitude = (double?)server["longitude"],
        });
});

api.MapPost("/v1/connections", async (HttpContext ctx, string sa_enabled) =>
{
    var form = await ctx.Request.ReadFormAsync();
    Log($"connection of '{form["device_name"]}' to {form["server_ip"]} over {form["protocol"]} (smart access {sa_enabled})");
    return Empty();
});

api.MapGet("/v1/device-security-posture/platforms/windows/rules", (HttpContext ctx) =>
    Cached(ctx, S(ctx).Org["dsp"]?["rules"] ?? new JsonObject()));

api.MapGet("/v1/device-security-posture/devices/{deviceId}/compliance", (HttpContext ctx, string deviceId) =>
    Results.Json(new { status = store.Compliance.GetValueOrDefault(deviceId) ?? Str(S(ctx).Org["dsp"], "default_status") ?? "allow" }));

// Blocks a device whose reported results miss the organisation's policy: a false check, a version
// below the minimum, a country outside the allowed ones.
api.MapPost("/v2/device-security-posture/device/evaluate", async (HttpContext ctx) =>
{
    var result = (await JsonNode.ParseAsync(ctx.Request.Body))!.AsObject();
    var policy = S(ctx).Org["dsp"]?["policy"];
    int V(JsonNode v, string part) => (int?)v?[part] ?? 0;
    var failed = Items(result, "string_criteria").Concat(Items(result, "boolean_criteria"))
            .Where(r => r["value"] is JsonValue v && v.TryGetValue(out bool b) && !b).Select(r => Str(r, "identifier"))
        .Concat(Items(result, "version_criteria").Where(r => Str(policy?["min_versions"], Str(r, "identifier")) is { } min
            && new Version(V(r["value"], "major"), V(r["value"], "minor"), V(r["value"], "patch")) < Version.Parse(min)).Select(r => Str(r, "identifier")))
        .Concat(Items(result, "array_element_criteria").Where(r => policy?["allowed_values"]?[Str(r, "identifier")] is JsonArray allowed
            && !allowed.Any(a => a?.ToString() == Str(r, "value"))).Select(r => Str(r, "identifier")))
        .ToList();
    var status = failed.Count == 0 ? "allow" : "block";
    store.Compliance[Str(result, "device_identifier") ?? S(ctx).DeviceId] = status;
    Log($"device security posture of '{Str(result, "device_identifier")}': {status} {string.Join(",", failed)}");
    return Results.Json(new { status });
});

api.MapPatch("/v1/device-settings/{setting}", async (HttpContext ctx, string setting) =>
{
    var body = (await JsonNode.ParseAsync(ctx.Request.Body))!.AsObject();
    var settings = store.DeviceSettings.TryGetValue(Str(body, "device_id") ?? "", out var known) ? known : store.DeviceSettings[Str(body, "device_id") ?? ""] = new JsonObject();
    settings[setting] = body["value"]?.DeepClone();
    return Empty();
});

api.MapPost("/v1/device-settings", async (HttpContext ctx) =>
{
    var body = (await JsonNode.ParseAsync(ctx.Request.Body))!.AsObject();
    store.DeviceSettings[Str(body, "device_id") ?? ""] = new JsonObject(Items(body, "settings")
        .Select(s => KeyValuePair.Create(Str(s, "setting_identifier"), s["value"]?.DeepClone())));
    return Empty();
});

api.MapGet("/v1/devices/{deviceId}/smartaccess", (HttpContext ctx, string deviceId) =>
{
    var name = store.SmartAccessNames.GetValueOrDefault(deviceId);
    return Results.Json(new { smart_access_name = name, smart_access_fqdn = name == null ? null : $"{name}.{Str(S(ctx).Org, "smart_access_domain")}" });
});

api.MapPost("/v1/devices/{deviceId}/smartaccess", async (HttpContext ctx, string deviceId) =>
{
    var name = (await ctx.Request.ReadFormAsync())["smart_access_name"].ToString().ToLowerInvariant();
    if (store.SmartAccessNames.Any(kv => kv.Value == name && kv.Key != deviceId)) return Error(400, 301028, "Smart access name is taken in the organization");
    store.SmartAccessNames[deviceId] = name;
    return Results.Json(new { smart_access_name = name, smart_access_fqdn = $"{name}.{Str(S(ctx).Org, "smart_access_domain")}" });
});

api.MapDelete("/v1/devices/{deviceId}/smartaccess", (string deviceId) => { store.SmartAccessNames.Remove(deviceId); return Empty(); });

// The signed-in user.
api.MapGet("/v1/users/current", (HttpContext ctx) =>
{
    var user = S(ctx).User;
    var email = Str(user, "email");
    return Results.Json(new
    {
        id = Str(user, "uid"), email, display_email = email, masked_display_email = email[..1] + "***" + email[email.IndexOf('@')..],
        display_name = Str(user, "display_name"), avatar_large = (string)null, avatar_small = (string)null,
    });
});

api.MapGet("/v1/users/services/credentials", (HttpContext ctx) => Results.Json(S(ctx).User["service_credentials"] ?? new JsonObject()));
api.MapGet("/v1/users/services", (HttpContext ctx) => Cached(ctx, S(ctx).User["services"] ?? new JsonArray()));
api.MapGet("/v1/app-settings", (HttpContext ctx) => Cached(ctx, S(ctx).Org["settings"] ?? new JsonObject()));
api.MapGet("/v1/dns/cybersec", (HttpContext ctx) =>
    Cached(ctx, (S(ctx).Org["threat_block_dns"] as JsonArray ?? new JsonArray()).Select(ip => new { ip_address = ip!.ToString() })));
api.MapGet("/v1/threat-protection/configuration", (HttpContext ctx) => Cached(ctx, S(ctx).Org["threat_protection"] ?? new JsonObject()));
foreach (var report in new[] { "/v1/threat-protection/download-protection/report-threat", "/v1/threat-protection/statistics" })
{
    open.MapPost(report, async (HttpContext ctx) => { Log($"{report}: {await new StreamReader(ctx.Request.Body).ReadToEndAsync()}"); return Empty(); });
}

api.MapPost("/v1/users/valsalia-keys", async (HttpContext ctx) => { S(ctx).User["valsalia_key"] = (await ctx.Request.ReadFormAsync())["key"].ToString(); return Empty(); });

api.MapGet("/v1/servers/bundles", (HttpContext ctx, double? latitude, double? longitude) =>
{
    var gateways = Gateways(S(ctx)).OrderBy(g => latitude == null ? 0 : Items(g, "servers")
        .Select(s => Math.Pow(((double?)s["latitude"] ?? 0) - latitude.Value, 2) + Math.Pow(((double?)s["longitude"] ?? 0) - longitude.GetValueOrDefault(), 2))
        .DefaultIfEmpty(double.MaxValue).Min()).ToList();
    var org = S(ctx).Org;
    return Cached(ctx, new JsonArray(
        Group(1, "shared", "Shared", [Group(2, "countries", "Countries", gateways.Where(g => Bool(g["shared"])).Select(Bundle))]),
        Group(3, Str(org, "identifier"), Str(org, "name"), [Group(4, "private", "Private", gateways.Where(g => !Bool(g["shared"])).Select(Bundle))])));
});

api.MapGet("/v1/servers/custom-dns", (HttpContext ctx) =>
    Results.Json(Gateways(S(ctx)).SelectMany(g => Items(g, "servers")).Where(s => s["custom_dns"] != null)
        .Select(s => new { hostname = Str(s, "hostname"), custom_dns = Str(s, "custom_dns") })));

api.MapPost("/v1/notifications/tokens", async (HttpContext ctx) =>
{
    var username = "u-" + (await ctx.Request.ReadFormAsync())["app_user_uid"];
    var password = NewSecret();
    store.BrokerLogins[username] = password;
    return Results.Json(new { endpoint = $"mqtts://{ctx.Request.Host.Host}:{mqttPort}", username, password });
});

// MFA of the signed-in user (a setup-only session may use these too).
api.MapGet("/v1/users/current/2fa/configuration", (HttpContext ctx) => Cached(ctx, MfaConfiguration(S(ctx).User)));

api.MapGet("/v1/users/current/2fa/totp/token", (HttpContext ctx) =>
{
    if (Mfa(S(ctx).User)["totp_secret"] != null) return Error(400, 301011, "Two-factor authentication is already active");
    S(ctx).PendingTotpSecret = NewBase32Secret();
    return Results.Json(new { token = S(ctx).PendingTotpSecret });
});

api.MapPost("/v1/users/current/2fa/sms/verification", async (HttpContext ctx) =>
{
    var phone = (await ctx.Request.ReadFormAsync())["phone_no"].ToString();
    if (!Regex.IsMatch(phone, @"^\+\d{7,15}$")) return Error(400, 301016, "Invalid phone number");
    S(ctx).PendingPhone = phone;
    Log($"SMS to {phone}: code {Str(store.Data, "sms_code")}");
    return Empty();
});

api.MapPost("/v1/users/current/2fa/{method}", async (HttpContext ctx, string method) =>
{
    var form = await ctx.Request.ReadFormAsync();
    var s = S(ctx);
    var mfa = Mfa(s.User);
    if (method is not ("totp" or "sms")) return Error(404, 0, "Unknown method");
    if (method == "totp")
    {
        if (form["token"] != s.PendingTotpSecret || !TotpValid(s.PendingTotpSecret, form["code"])) return Error(400, 301012, "Invalid two-factor code");
        mfa["totp_secret"] = s.PendingTotpSecret;
    }
    else
    {
        if (s.PendingPhone == null || form["code"] != Str(store.Data, "sms_code")) return Error(400, 301023, "Invalid SMS code");
        mfa["sms"] = new JsonObject { ["phone_no"] = s.PendingPhone, ["code"] = Str(store.Data, "sms_code") };
    }

    Log($"{method} two-factor authentication enabled for {Str(s.User, "email")}");
    return Results.Json(new JsonObject { ["recovery_codes"] = RecoveryCodes(s.User) });
});

api.MapPost("/v1/users/current/verification-code", (HttpContext ctx) =>
{
    var user = S(ctx).User;
    var code = Str(user, "email_code") ?? RandomNumberGenerator.GetInt32(1000000).ToString("D6");
    store.EmailCodes[Str(user, "uid")] = code;
    Log($"e-mail to {Str(user, "email")}: verification code {code}");
    return Empty();
});

api.MapDelete("/v2/users/current/2fa/{method}", (HttpContext ctx, string method) =>
{
    var user = S(ctx).User;
    var code = ctx.Request.Headers["X-Verification-Code"].ToString();
    var verified = ctx.Request.Headers["X-Verification-Type"].ToString() switch
    {
        "password" => code == Str(user, "password"),
        "email_code" => store.EmailCodes.Remove(Str(user, "uid"), out var sent) && sent == code,
        _ => false,
    };
    if (!verified) return Error(400, 301046, "Invalid verification code");
    var key = method == "totp" ? "totp_secret" : method;
    if (Mfa(user)[key] == null) return method == "sms" ? Error(400, 301015, "SMS two-factor authentication is not active") : Error(400, 301017, "TOTP two-factor authentication is not active");
    Mfa(user).Remove(key);
    return Empty();
});

// Analytics host.
open.MapPost("/v1/events", async (HttpContext ctx) =>
{
    var form = await ctx.Request.ReadFormAsync();
    Log($"analytics event {form["ec"]}/{form["ea"]}/{form["el"]}");
    return Empty();
});

// The update feed the service's updater reads (one <update> per entry of "updates" in the data file).
open.MapGet("/win/latest/update.xml", () => Results.Text(new XElement("updates",
    (store.Data["updates"]?.AsArray() ?? new JsonArray()).Select(u => new XElement("update", new XAttribute("product", "CalsaTra"),
        new XAttribute("channel", (string)u["channel"]), new XAttribute("version", (string)u["version"]), new XAttribute("title", (string)u["title"])))).ToString(), "application/xml"));

// A tunnel's server address tells the client its address on the tunnel.
open.MapGet("/ip", (HttpContext ctx) =>
    tunnelClientIps.FirstOrDefault(ip => TunnelServerIp(ip) == ctx.Connection.LocalIpAddress?.ToString()) is { } ip
        ? Results.Json(new { dynamic_ip = ip })
        : Results.NotFound()).RequireHost("*:4444");

// For runs: publish a push message, change feature flags, read a data-file user's current TOTP code.
open.MapPost("/_admin/publish", async (HttpContext ctx) =>
{
    var request = (await JsonNode.ParseAsync(ctx.Request.Body))!.AsObject();
    var payload = new JsonObject { ["message"] = new JsonObject { ["data"] = new JsonObject {
        ["event"] = new JsonObject { ["type"] = Str(request, "event") },
        ["metadata"] = new JsonObject { ["message_id"] = Guid.NewGuid().ToString() } } } }.ToJsonString();
    await broker.InjectApplicationMessage(new InjectedMqttApplicationMessage(new MqttApplicationMessageBuilder()
        .WithTopic(Str(request, "topic")).WithPayload(Encoding.UTF8.GetBytes(payload))
        .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce).Build()) { SenderClientId = "backend" });
    return Results.Json(new { topic = Str(request, "topic"), payload = JsonNode.Parse(payload) });
});

// Replaces an organisation's feature flags (without one, the public flags), for a push to have refetched.
open.MapPut("/_admin/feature-flags", async (HttpContext ctx, string organization = null) =>
{
    var flags = await JsonNode.ParseAsync(ctx.Request.Body);
    if (organization == null) store.Data["feature_flags"]!["public"] = flags;
    else if (store.Org(organization) is { } org) org["feature_flags"] = flags;
    else return Error(404, 1001, "Organization not found");
    return Empty();
});

open.MapGet("/_admin/totp/{email}", (string email) =>
    store.Orgs.Select(o => User(o, email)).FirstOrDefault(u => u != null) is { } user && Str(Mfa(user), "totp_secret") is { } secret
        ? Results.Text(Totp(secret) + "\n")
        : Results.Text("No TOTP secret for that user.\n", statusCode: 404));

app.Run();
