// Stand-in for the product's server at aiassistantlite.example (a sign-in, licence, billing and AI
// service, and the update channel), which can't be had here. It answers what BackendApiClient,
// UpdateService and the updater send, over HTTPS with a self-signed certificate of its own:
// - the e-mail code is printed on this console instead of being mailed;
// - the licence server always refuses (inactive, no plan) and every promotional code is refused;
// - checkout answers unpaid (licenseStatus pending);
// - AI answers are computed from the request and streamed word by word;
// - a Microsoft access token of the sign-in stand-in below (API scope) is refused with
//   identity_not_linked until api/identity/link/microsoft links its account, then taken like a
//   device token.
// It also stands for Microsoft's sign-in service at login.microsoftonline.com, which MSAL talks to
// unchanged (instance discovery, authorize and token, under common/ or the account's tenant). It
// shows no page: it signs in at once as the login_hint, else as the machine's user at the address
// that the stand-in Outlook gives as its current user.
// Options: --urls (default https://127.0.0.1:443), --updates DIR (files served under download/).
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.RegularExpressions;

var builder = WebApplication.CreateBuilder(args);
X509Certificate2 certificate = LoadOrCreateCertificate(AppContext.BaseDirectory);
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = certificate));
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("https://127.0.0.1:443");
}

builder.Logging.SetMinimumLevel(LogLevel.Warning);
string updatesDirectory = builder.Configuration["updates"];
var app = builder.Build();

var challenges = new ConcurrentDictionary<string, Challenge>();
var sessions = new ConcurrentDictionary<string, string>();
string clientId = Guid.NewGuid().ToString();
const string ApiScope = "api://aiassistantlite.example/access_as_user";
const string GraphScope = "User.Read";
string tenantId = Guid.NewGuid().ToString();
var authorizationCodes = new ConcurrentDictionary<string, MicrosoftGrant>();
var refreshTokens = new ConcurrentDictionary<string, MicrosoftGrant>();
var microsoftTokens = new ConcurrentDictionary<string, MicrosoftGrant>();
var linkedAccounts = new ConcurrentDictionary<string, bool>();

IResult Error(int status, string error, string message) =>
    Results.Json(new { error, message }, statusCode: status);

static string BearerToken(HttpRequest request)
{
    string header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ", StringComparison.Ordinal) ? header.Substring(7).Trim() : string.Empty;
}

// The e-mail of the device session behind the request's bearer token, or null.
string SessionEmail(HttpRequest request) =>
    sessions.TryGetValue(BearerToken(request), out string email) ? email : null;

// The Microsoft account behind the request's bearer token when it is an API token, or null.
MicrosoftGrant ApiGrant(HttpRequest request) =>
    microsoftTokens.TryGetValue(BearerToken(request), out MicrosoftGrant grant) && grant.Scopes.Contains(ApiScope) ? grant : null;

IResult Unauthorized() => Error(401, "unauthorized", "Sesja urządzenia jest nieznana lub wygasła.");

// Null when the bearer token is a device session or the API token of a linked Microsoft account;
// else the answer that refuses it.
IResult Refusal(HttpRequest request)
{
    if (SessionEmail(request) != null)
    {
        return null;
    }

    MicrosoftGrant grant = ApiGrant(request);
    if (grant == null)
    {
        return Unauthorized();
    }

    return linkedAccounts.ContainsKey(grant.ObjectId)
        ? null
        : Error(403, "identity_not_linked", "Konto Microsoft nie jest powiązane z kontem AiAssistant Lite.");
}

object IssueDeviceToken(string email)
{
    string token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
    sessions[token] = email;
    return new { accessToken = token, expiresAt = DateTime.UtcNow.AddDays(180), email, renewAfterDays = 7 };
}

app.MapGet("/api/auth/config", () => new
{
    authority = "https://login.microsoftonline.com/common",
    clientId,
    scope = ApiScope,
    graphScope = GraphScope,
    emailAuthenticationEnabled = true
});

app.MapPost("/api/auth/email/request-code", (EmailRequest body) =>
{
    if (string.IsNullOrWhiteSpace(body.Email) || !body.Email.Contains('@'))
    {
        return Error(400, "invalid_email", "Adres e-mail jest nieprawidłowy.");
    }

    string challengeId = Guid.NewGuid().ToString("N");
    string code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
    DateTime expiresAt = DateTime.UtcNow.AddMinutes(10);
    challenges[challengeId] = new Challenge(body.Email.Trim().ToLowerInvariant(), code, expiresAt);
    Console.WriteLine($"Kod weryfikacyjny dla {body.Email}: {code} (wyzwanie {challengeId})");
    return Results.Json(new { challengeId, expiresAt });
});

app.MapPost("/api/auth/email/verify-code", (EmailRequest body) =>
{
    if (body.ChallengeId == null ||
        !challenges.TryGetValue(body.ChallengeId, out Challenge challenge) ||
        challenge.ExpiresAt <= DateTime.UtcNow ||
        !string.Equals(challenge.Email, body.Email?.Trim(), StringComparison.OrdinalIgnoreCase) ||
        !string.Equals(challenge.Code, body.Code?.Trim(), StringComparison.Ordinal))
    {
        return Error(400, "invalid_code", "Kod weryfikacyjny jest nieprawidłowy lub wygasł.");
    }

    challenges.TryRemove(body.ChallengeId, out _);
    return Results.Json(IssueDeviceToken(challenge.Email));
});

app.MapPost("/api/auth/email/refresh", (HttpRequest request) =>
{
    string email = SessionEmail(request);
    if (email == null)
    {
        return Unauthorized();
    }

    sessions.TryRemove(BearerToken(request), out _);
    return Results.Json(IssueDeviceToken(email));
});

app.MapPost("/api/auth/email/logout", (HttpRequest request) =>
{
    if (SessionEmail(request) == null)
    {
        return Unauthorized();
    }

    sessions.TryRemove(BearerToken(request), out _);
    return Results.NoContent();
});

// Links the account of the API token in the bearer when the body's token is a Graph token of the
// same account.
app.MapPost("/api/identity/link/microsoft", (HttpRequest request, LinkRequest body) =>
{
    MicrosoftGrant grant = ApiGrant(request);
    if (grant == null)
    {
        return Error(401, "unauthorized", "Token Microsoft jest nieznany lub wygasł.");
    }

    if (body?.AccessToken == null ||
        !microsoftTokens.TryGetValue(body.AccessToken, out MicrosoftGrant graphGrant) ||
        !graphGrant.Scopes.Contains(GraphScope))
    {
        return Error(400, "graph_token_invalid", "Token Microsoft Graph jest nieprawidłowy.");
    }

    if (graphGrant.ObjectId != grant.ObjectId)
    {
        return Error(400, "identity_mismatch", "Tokeny należą do różnych kont Microsoft.");
    }

    linkedAccounts[grant.ObjectId] = true;
    Console.WriteLine($"Powiązano konto Microsoft: {grant.Email}");
    return Results.NoContent();
});

app.MapGet("/api/license/status", (HttpRequest request) =>
    Refusal(request) ??
        Results.Json(new { status = "inactive", licensePlan = (string)null, validUntil = (DateTime?)null, promoCodeEligible = true }));

app.MapPost("/api/license/promotional-code", (HttpRequest request) =>
    Refusal(request) ??
        Error(400, "promotional_code_invalid", "Kod promocyjny jest nieprawidłowy lub nieaktywny."));

app.MapPost("/api/billing/paddle/checkout", (HttpRequest request) =>
{
    if (Refusal(request) is IResult refusal)
    {
        return refusal;
    }

    string checkoutId = Guid.NewGuid().ToString("N");
    return Results.Json(new
    {
        checkoutId,
        checkoutUrl = "https://aiassistantlite.example/checkout/" + checkoutId,
        licenseStatus = "pending",
        message = "Płatność nie została jeszcze potwierdzona."
    });
});

app.MapPut("/api/client/state", (HttpRequest request, ClientRequest body) =>
{
    if (Refusal(request) is IResult refusal)
    {
        return refusal;
    }

    Console.WriteLine($"Stan klienta: wersja {body.AppVersion}");
    return Results.NoContent();
});

app.MapPost("/api/client/startup-diagnostics", (HttpRequest request, ClientRequest body) =>
{
    if (Refusal(request) is IResult refusal)
    {
        return refusal;
    }

    Console.WriteLine($"Diagnostyka startu: wersja {body.AppVersion}, rekordów {body.Records?.Count ?? 0}");
    return Results.NoContent();
});

app.MapPost("/api/ai/{operation}", async (string operation, HttpContext context) =>
{
    if (Refusal(context.Request) is IResult refusal)
    {
        await refusal.ExecuteAsync(context);
        return;
    }

    AiRequest body = await context.Request.ReadFromJsonAsync<AiRequest>();
    string text = operation switch
    {
        "summarize" => Summarize(body.Content, body.SummaryDetailMode),
        "translate" => $"Tłumaczenie ({body.TargetLanguage}):\n{body.Content}",
        "security-check" => SecurityCheck(body.Content),
        "reply-draft" => ReplyDraft(body),
        _ => null
    };
    if (text == null)
    {
        await Error(404, "unknown_operation", "Nieznana operacja AI.").ExecuteAsync(context);
        return;
    }

    context.Response.ContentType = "text/event-stream";
    foreach (string word in Regex.Split(text, @"(?<=\s)").Where(word => word.Length > 0))
    {
        await context.Response.WriteAsync("event: delta\ndata: " + JsonSerializer.Serialize(new { delta = word }) + "\n\n");
        await context.Response.Body.FlushAsync();
    }

    long inputTokens = CountWords(body.Content) + CountWords(body.AdditionalInstructions);
    long outputTokens = CountWords(text);
    var completed = new
    {
        text,
        model = "aiassistantlite-stand-in",
        usage = new { inputTokens, outputTokens, totalTokens = inputTokens + outputTokens, remainingMonthlyTokens = 0 }
    };
    await context.Response.WriteAsync("event: completed\ndata: " + JsonSerializer.Serialize(completed) + "\n\n");
});

// Microsoft's sign-in service, as MSAL asks it for the authority https://login.microsoftonline.com/common
// and, once an account is known, for the account's tenant.
app.MapGet("/common/discovery/instance", () => Results.Json(new Dictionary<string, object>
{
    ["tenant_discovery_endpoint"] = "https://login.microsoftonline.com/common/v2.0/.well-known/openid-configuration",
    ["api-version"] = "1.1",
    ["metadata"] = new[]
    {
        new
        {
            preferred_network = "login.microsoftonline.com",
            preferred_cache = "login.windows.net",
            aliases = new[] { "login.microsoftonline.com", "login.windows.net", "login.microsoft.com", "sts.windows.net" }
        }
    }
}));

// Signs in at once and sends the browser back to MSAL's loopback listener with a code.
app.MapGet("/{tenant}/oauth2/v2.0/authorize", (HttpRequest request) =>
{
    string redirectUri = request.Query["redirect_uri"];
    if (!Uri.TryCreate(redirectUri, UriKind.Absolute, out _))
    {
        return Results.BadRequest("redirect_uri");
    }

    string loginHint = request.Query["login_hint"];
    string email = string.IsNullOrWhiteSpace(loginHint)
        ? Environment.UserName + "@" + Environment.MachineName + ".example"
        : loginHint.Trim();
    string code = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    authorizationCodes[code] = MicrosoftGrant.For(email, request.Query["scope"]);
    Console.WriteLine($"Logowanie Microsoft: {email}");
    return Results.Redirect(redirectUri + "?code=" + code + "&state=" + Uri.EscapeDataString(request.Query["state"].ToString()));
});

app.MapPost("/{tenant}/oauth2/v2.0/token", async (HttpRequest request) =>
{
    IFormCollection form = await request.ReadFormAsync();
    string grantType = form["grant_type"];
    MicrosoftGrant grant = null;
    bool known = grantType == "authorization_code"
        ? authorizationCodes.TryRemove(form["code"].ToString(), out grant)
        : grantType == "refresh_token" && refreshTokens.TryGetValue(form["refresh_token"].ToString(), out grant);
    if (!known)
    {
        return Results.Json(new { error = "invalid_grant", error_description = "The code or refresh token is unknown." }, statusCode: 400);
    }

    string scope = form["scope"];
    string accessToken = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
    string refreshToken = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
    microsoftTokens[accessToken] = MicrosoftGrant.For(grant.Email, scope);
    refreshTokens[refreshToken] = grant;
    long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    var idToken = new
    {
        aud = form["client_id"].ToString(),
        iss = $"https://login.microsoftonline.com/{tenantId}/v2.0",
        iat = now,
        nbf = now,
        exp = now + 3600,
        name = Environment.UserName,
        oid = grant.ObjectId,
        preferred_username = grant.Email,
        sub = grant.ObjectId,
        tid = tenantId,
        ver = "2.0"
    };
    return Results.Json(new
    {
        token_type = "Bearer",
        scope,
        expires_in = 3600,
        ext_expires_in = 3600,
        access_token = accessToken,
        refresh_token = refreshToken,
        id_token = Base64Url(new { alg = "none", typ = "JWT" }) + "." + Base64Url(idToken) + ".",
        client_info = Base64Url(new { uid = grant.ObjectId, utid = tenantId })
    });
});

app.MapGet("/download/{file}", (string file) =>
{
    string path = updatesDirectory == null ? null : Path.Combine(updatesDirectory, Path.GetFileName(file));
    return path != null && File.Exists(path)
        ? Results.File(Path.GetFullPath(path), "application/octet-stream")
        : Results.NotFound();
});

app.Run();

static string Base64Url(object value) =>
    Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(value)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

static long CountWords(string text) =>
    string.IsNullOrWhiteSpace(text) ? 0 : text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;

// The first sentence for Minimum, the first three for Standard, as HTML paragraphs.
static string Summarize(string content, string detailMode)
{
    int count = string.Equals(detailMode, "Standard", StringComparison.OrdinalIgnoreCase) ? 3 : 1;
    IEnumerable<string> sentences = Regex.Split(content ?? string.Empty, @"(?<=[.!?])\s+")
        .Select(sentence => sentence.Trim())
        .Where(sentence => sentence.Length > 0)
        .Take(count);
    return string.Concat(sentences.Select(sentence => "<p>" + WebUtility.HtmlEncode(sentence) + "</p>"));
}

static string SecurityCheck(string content)
{
    string[] links = Regex.Matches(content ?? string.Empty, @"https?://[^\s<>""]+").Select(match => match.Value).Distinct().ToArray();
    string[] addresses = Regex.Matches(content ?? string.Empty, @"[\w.+-]+@[\w-]+(\.[\w-]+)+").Select(match => match.Value).Distinct().ToArray();
    return "Linki: " + (links.Length == 0 ? "brak" : string.Join(", ", links)) + "\n" +
        "Adresy e-mail: " + (addresses.Length == 0 ? "brak" : string.Join(", ", addresses));
}

static string ReplyDraft(AiRequest body)
{
    string firstLine = (body.Content ?? string.Empty).Split('\n')[0].Trim();
    return $"Szkic ({body.DraftMode}): {firstLine}\n\n{body.AdditionalInstructions}".TrimEnd();
}

// The key pair is kept beside the output for later starts; the public part is written as PEM for
// `cert-sync --user`.
static X509Certificate2 LoadOrCreateCertificate(string directory)
{
    string pfxPath = Path.Combine(directory, "aiassistantlite-backend.pfx");
    string pemPath = Path.Combine(directory, "aiassistantlite-backend.pem");
    if (!File.Exists(pfxPath))
    {
        using RSA key = RSA.Create(2048);
        var request = new CertificateRequest("CN=aiassistantlite.example", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("aiassistantlite.example");
        names.AddDnsName("login.microsoftonline.com");
        names.AddDnsName("localhost");
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, false));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        using X509Certificate2 created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
        File.WriteAllBytes(pfxPath, created.Export(X509ContentType.Pfx));
        File.WriteAllText(pemPath, created.ExportCertificatePem() + "\n");
    }

    Console.WriteLine("Certyfikat: " + pemPath);
    return X509CertificateLoader.LoadPkcs12FromFile(pfxPath, null);
}

internal sealed record Challenge(string Email, string Code, DateTime ExpiresAt);

internal sealed record EmailRequest(string Email, string ChallengeId, string Code, string AppVersion);

internal sealed record LinkRequest(string AccessToken);

// A Microsoft account that signed in, with the scopes of a code or token; the object id follows
// from the address, so the same account keeps it.
internal sealed record MicrosoftGrant(string Email, string ObjectId, string[] Scopes)
{
    internal static MicrosoftGrant For(string email, string scope) => new(
        email,
        new Guid(MD5.HashData(System.Text.Encoding.UTF8.GetBytes(email.ToLowerInvariant()))).ToString(),
        (scope ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries));
}

internal sealed record ClientRequest(string AppVersion, List<JsonElement> Records);

internal sealed record AiRequest(
    string Content,
    string OutputLanguage,
    string SummaryDetailMode,
    string TargetLanguage,
    string DraftMode,
    string AdditionalInstructions);
