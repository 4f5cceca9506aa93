// Backend stand-in: the data file and what sign-in keeps in memory (sessions, MFA tokens, broker logins).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Threading;

namespace Backend;

/// <summary>A signed-in device of a user; a setup-only session may only set up MFA.</summary>
public class Session
{
    public string Token, RefreshToken, DeviceId, PendingTotpSecret, PendingPhone;
    public JsonObject Org, User;
    public DateTime ExpiresAt;
    public bool SetupOnly;
}

/// <summary>
/// The organisations, users, gateways and settings of data.json (changed in memory only) and the
/// state of the running stand-in. Callers hold Gate while they read or change anything.
/// </summary>
public class Store
{
    public readonly SemaphoreSlim Gate = new(1, 1);
    public readonly Dictionary<string, Session> Sessions = new();
    public readonly Dictionary<string, (JsonObject Org, JsonObject User, string DeviceId)> MfaTokens = new();
    public readonly Dictionary<string, (JsonObject Org, string Challenge)> OAuthSessions = new();
    public readonly Dictionary<string, (JsonObject Org, JsonObject User, string Challenge)> ExchangeTokens = new();
    public readonly Dictionary<string, string> BrokerLogins = new();
    public readonly Dictionary<string, string> EmailCodes = new();
    public readonly Dictionary<string, string> Compliance = new();
    public readonly Dictionary<string, string> SmartAccessNames = new();
    public readonly Dictionary<string, JsonObject> DeviceSettings = new();

    public Store(string path)
    {
        Data = JsonNode.Parse(File.ReadAllText(path))!.AsObject();
    }

    public JsonObject Data { get; }

    public int CacheSeconds => (int?)Data["cache_seconds"] ?? 300;

    public IEnumerable<JsonObject> Orgs => Data["organisations"]!.AsArray().Select(o => o!.AsObject());

    public JsonObject Org(string identifier) =>
        Orgs.FirstOrDefault(o => string.Equals(Str(o, "identifier"), identifier, StringComparison.OrdinalIgnoreCase));

    public static JsonObject User(JsonObject org, string email) =>
        Items(org, "users").FirstOrDefault(u => string.Equals(Str(u, "email"), email, StringComparison.OrdinalIgnoreCase));

    public Session NewSession(JsonObject org, JsonObject user, string deviceId, bool setupOnly = false)
    {
        var session = new Session
        {
            Token = NewSecret(),
            RefreshToken = NewSecret(),
            DeviceId = deviceId,
            Org = org,
            User = user,
            SetupOnly = setupOnly,
        };
        Renew(session);
        Sessions[session.Token] = session;
        return session;
    }

    /// <summary>The live session of an access token; setup-only sessions only where allowed.</summary>
    public Session ByToken(string token, bool allowSetupOnly)
    {
        return token != null && Sessions.TryGetValue(token, out var s) && s.ExpiresAt > DateTime.UtcNow && (!s.SetupOnly || allowSetupOnly)
            ? s
            : null;
    }

    /// <summary>Gives the session of a refresh token new tokens; the old ones stop working.</summary>
    public Session Refresh(string refreshToken)
    {
        var session = Sessions.Values.FirstOrDefault(s => !s.SetupOnly && s.RefreshToken == refreshToken);
        if (session == null)
        {
            return null;
        }

        Sessions.Remove(session.Token);
        session.Token = NewSecret();
        session.RefreshToken = NewSecret();
        Renew(session);
        Sessions[session.Token] = session;
        return session;
    }

    /// <summary>True when the user's other signed-in devices already fill the device limit.</summary>
    public bool DeviceLimitReached(JsonObject org, JsonObject user, string deviceId)
    {
        var limit = (int?)user["device_limit"] ?? (int?)org["device_limit"] ?? 0;
        var others = Sessions.Values.Where(s => s.User == user && !s.SetupOnly && s.DeviceId != deviceId)
            .Select(s => s.DeviceId).Distinct().Count();
        return limit > 0 && others >= limit;
    }

    private void Renew(Session session)
    {
        session.ExpiresAt = DateTime.UtcNow.AddSeconds((int?)Data["token_lifetime_seconds"] ?? 3600);
    }

    public static string NewSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

    public static string Str(JsonNode node, string key) => node?[key]?.ToString();

    public static bool Bool(JsonNode node) => node is JsonValue v && v.TryGetValue(out bool b) && b;

    public static IEnumerable<JsonObject> Items(JsonNode node, string key) =>
        (node?[key] as JsonArray ?? new JsonArray()).Select(n => n!.AsObject());

    /// <summary>The current RFC 6238 code (SHA-1, 30 s, 6 digits) of a base32 secret, shifted by steps.</summary>
    public static string Totp(string base32Secret, int steps = 0)
    {
        var key = FromBase32(base32Secret);
        var counter = BitConverter.GetBytes(DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30 + steps);
        if (BitConverter.IsLittleEndian)
        {
            Array.Reverse(counter);
        }

        var hash = HMACSHA1.HashData(key, counter);
        var offset = hash[^1] & 0xf;
        var value = ((hash[offset] & 0x7f) << 24 | hash[offset + 1] << 16 | hash[offset + 2] << 8 | hash[offset + 3]) % 1000000;
        return value.ToString("D6");
    }

    public static bool TotpValid(string base32Secret, string code) =>
        base32Secret != null && code != null && new[] { -1, 0, 1 }.Any(step => Totp(base32Secret, step) == code.Trim());

    private const string Base32Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

    public static string NewBase32Secret() =>
        string.Concat(RandomNumberGenerator.GetBytes(20).Chunk(5).SelectMany(chunk =>
        {
            var bits = chunk.Aggregate(0L, (acc, b) => acc << 8 | b);
            return Enumerable.Range(0, 8).Select(i => Base32Alphabet[(int)(bits >> (35 - 5 * i)) & 31]);
        }));

    private static byte[] FromBase32(string text)
    {
        var bytes = new List<byte>();
        int buffer = 0, bits = 0;
        foreach (var c in text.ToUpperInvariant().Where(c => Base32Alphabet.Contains(c)))
        {
            buffer = (buffer << 5 | Base32Alphabet.IndexOf(c)) & 0xffff;
            bits += 5;
            if (bits >= 8)
            {
                bytes.Add((byte)(buffer >> (bits - 8)));
                bits -= 8;
            }
        }

        return bytes.ToArray();
    }
}
