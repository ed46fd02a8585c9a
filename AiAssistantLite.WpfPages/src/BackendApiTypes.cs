/*
 * Holds the JSON shapes exchanged with the backend, plus two pieces of sign-in state.
 * BackendAuthenticationClient gets Microsoft identity tokens through MSAL: it tries the cached
 * account silently first and opens the system browser only when the caller allows it. It keeps one
 * public client application, rebuilt only when the trimmed client id or authority changes, and
 * stores its token cache under LocalApplicationData\AiAssistantLite\identity.
 * BackendDeviceTokenStore keeps one email device session as a single file in that same folder,
 * encrypted with DPAPI for the current user, and deletes the file when a loaded session fails
 * validation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensions.Msal;
using Newtonsoft.Json;

namespace AiAssistantLite
{
    /// <summary>
    /// License state returned by the backend. ValidUntil stays null when the JSON omits it or sends
    /// null, and PromoCodeEligible defaults to false when the field is absent.
    /// </summary>
    internal sealed class BackendLicenseStatus
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("licensePlan")]
        public string LicensePlan { get; set; }

        [JsonProperty("validUntil")]
        public DateTime? ValidUntil { get; set; }

        [JsonProperty("promoCodeEligible")]
        public bool PromoCodeEligible { get; set; }
    }

    /// <summary>
    /// Result of starting a checkout. Every field is a plain string, so any field missing from the
    /// JSON is left null.
    /// </summary>
    internal sealed class BackendCheckoutResponse
    {
        [JsonProperty("checkoutUrl")]
        public string CheckoutUrl { get; set; }

        [JsonProperty("checkoutId")]
        public string CheckoutId { get; set; }

        [JsonProperty("licenseStatus")]
        public string LicenseStatus { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// Reply to an email challenge request. ExpiresAt is not nullable, so a missing value
    /// deserializes as DateTime.MinValue rather than null.
    /// </summary>
    internal sealed class BackendEmailChallengeResponse
    {
        [JsonProperty("challengeId")]
        public string ChallengeId { get; set; }

        [JsonProperty("expiresAt")]
        public DateTime ExpiresAt { get; set; }
    }

    /// <summary>
    /// Device token issued by the backend. RenewAfterDays is an integer day count and reads as 0
    /// when the JSON leaves it out.
    /// </summary>
    internal sealed class BackendDeviceTokenResponse
    {
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty("expiresAt")]
        public DateTime ExpiresAt { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("renewAfterDays")]
        public int RenewAfterDays { get; set; }
    }

    /// <summary>
    /// Bundles the backend access token with the configuration and Microsoft token it was obtained
    /// with. Only the constructor sets these values, so an instance never changes after it is
    /// built.
    /// </summary>
    internal sealed class BackendAuthorization
    {
        internal BackendAuthorization(
            string accessToken,
            BackendPublicAuthenticationConfig configuration,
            BackendAccessToken microsoftToken)
        {
            AccessToken = accessToken;
            Configuration = configuration;
            MicrosoftToken = microsoftToken;
        }

        internal string AccessToken { get; private set; }
        internal BackendPublicAuthenticationConfig Configuration { get; private set; }
        internal BackendAccessToken MicrosoftToken { get; private set; }
    }

    internal sealed class BackendAiTextResponse
    {
        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("usage")]
        public BackendAiUsageResponse Usage { get; set; }
    }

    /// <summary>
    /// One text fragment carried in the delta field of an incremental response event.
    /// </summary>
    internal sealed class BackendAiDeltaEvent
    {
        [JsonProperty("delta")]
        public string Delta { get; set; }
    }

    /// <summary>
    /// Token counters are long rather than int, so large monthly totals cannot overflow during
    /// deserialization.
    /// </summary>
    internal sealed class BackendAiUsageResponse
    {
        [JsonProperty("inputTokens")]
        public long InputTokens { get; set; }

        [JsonProperty("outputTokens")]
        public long OutputTokens { get; set; }

        [JsonProperty("totalTokens")]
        public long TotalTokens { get; set; }

        [JsonProperty("remainingMonthlyTokens")]
        public long RemainingMonthlyTokens { get; set; }
    }

    internal sealed class BackendErrorResponse
    {
        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// Exception that keeps the optional HTTP status and backend error code beside the message.
    /// Both stay null when the caller does not supply them.
    /// </summary>
    internal sealed class BackendApiException : Exception
    {
        internal BackendApiException(string message, HttpStatusCode? statusCode = null, string errorCode = null)
            : base(message)
        {
            StatusCode = statusCode;
            ErrorCode = errorCode;
        }

        internal HttpStatusCode? StatusCode { get; private set; }
        internal string ErrorCode { get; private set; }
    }

    internal sealed class BackendAuthenticationClient
    {
        /// <summary>
        /// Only one caller at a time may build a new application. The cap of 1 makes the semaphore
        /// a lock that can be awaited.
        /// </summary>
        private readonly SemaphoreSlim initializationLock = new SemaphoreSlim(1, 1);
        private IPublicClientApplication application;
        private string applicationKey;
        private MsalCacheHelper cacheHelper;

        /// <summary>
        /// Returns a token for the single scope, or null when interactive sign-in is disallowed and
        /// a silent attempt is impossible or needs the UI. Only MsalUiRequiredException is caught,
        /// so any other MSAL or cancellation failure reaches the caller.
        /// </summary>
        internal async Task<BackendAccessToken> AcquireTokenAsync(
            BackendPublicAuthenticationConfig configuration,
            string scope,
            bool allowInteractive,
            IAccount account = null,
            CancellationToken cancellationToken = default)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            if (string.IsNullOrWhiteSpace(scope))
            {
                throw new InvalidOperationException("Zakres logowania nie jest skonfigurowany.");
            }

            IPublicClientApplication client = await GetApplicationAsync(configuration).ConfigureAwait(false);
            // When the caller supplies no account, the first account in the cache is used, which
            // may be none at all.
            if (account == null)
            {
                IEnumerable<IAccount> accounts = await client.GetAccountsAsync().ConfigureAwait(false);
                account = accounts.FirstOrDefault();
            }

            if (account != null)
            {
                try
                {
                    AuthenticationResult silentResult = await client
                        .AcquireTokenSilent(new[] { scope }, account)
                        .ExecuteAsync(cancellationToken)
                        .ConfigureAwait(false);

                    return new BackendAccessToken(silentResult.AccessToken, silentResult.Account);
                }
                catch (MsalUiRequiredException)
                {
                    // A UI-required failure ends here only when prompting is forbidden. Otherwise
                    // control falls through to the interactive path below.
                    if (!allowInteractive)
                    {
                        return null;
                    }
                }
            }
            else if (!allowInteractive)
            {
                // There is nothing to try silently and prompting is forbidden, so the method
                // returns null without showing any UI.
                return null;
            }

            // Turning off the embedded web view makes MSAL use the system browser, which pairs
            // with the loopback redirect URI set in GetApplicationAsync.
            AcquireTokenInteractiveParameterBuilder interactiveBuilder = client
                .AcquireTokenInteractive(new[] { scope })
                .WithUseEmbeddedWebView(false);
            // Pre-filling the username from the known account lets the browser sign-in start on
            // that identity.
            if (account != null && !string.IsNullOrWhiteSpace(account.Username))
            {
                interactiveBuilder = interactiveBuilder.WithLoginHint(account.Username);
            }

            AuthenticationResult interactiveResult = await interactiveBuilder
                .ExecuteAsync(cancellationToken)
                .ConfigureAwait(false);
            return new BackendAccessToken(interactiveResult.AccessToken, interactiveResult.Account);
        }

        /// <summary>
        /// Returns the cached application when it was built for the same client id and authority,
        /// otherwise builds and caches a new one. Both config values are trimmed before use, so
        /// surrounding whitespace does not force a rebuild.
        /// </summary>
        private async Task<IPublicClientApplication> GetApplicationAsync(BackendPublicAuthenticationConfig configuration)
        {
            string clientId = configuration.ClientId.Trim();
            string authority = configuration.Authority.Trim();
            string key = clientId + "|" + authority;

            // This fast path skips the semaphore once an application exists. The check is repeated
            // inside the lock because another caller may have finished building in between.
            if (application != null && string.Equals(applicationKey, key, StringComparison.Ordinal))
            {
                return application;
            }

            await initializationLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (application != null && string.Equals(applicationKey, key, StringComparison.Ordinal))
                {
                    return application;
                }

                IPublicClientApplication newApplication = PublicClientApplicationBuilder
                    .Create(clientId)
                    .WithAuthority(authority, true)
                    .WithRedirectUri("http://localhost")
                    .Build();

                // Persisting the token cache is best effort. If any step fails, the failure is
                // logged and the application is still returned without a registered persistent
                // cache.
                MsalCacheHelper newCacheHelper = null;
                try
                {
                    string cacheDirectory = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "AiAssistantLite",
                        "identity");
                    Directory.CreateDirectory(cacheDirectory);
                    StorageCreationProperties storageProperties = new StorageCreationPropertiesBuilder(
                            "msal.cache",
                            cacheDirectory)
                        .Build();
                    newCacheHelper = await MsalCacheHelper.CreateAsync(storageProperties).ConfigureAwait(false);
                    newCacheHelper.RegisterCache(newApplication.UserTokenCache);
                }
                catch (Exception exception)
                {
                    StartupDiagnostics.LogException("MSAL_SecureCache_Unavailable", exception);
                }

                // The application and its key are stored together inside the lock, so a reader on
                // the fast path sees a key that matches the stored application.
                application = newApplication;
                applicationKey = key;
                cacheHelper = newCacheHelper;
                return application;
            }
            finally
            {
                initializationLock.Release();
            }
        }
    }

    internal sealed class BackendAccessToken
    {
        internal BackendAccessToken(string accessToken, IAccount account)
        {
            AccessToken = accessToken;
            Account = account;
        }

        internal string AccessToken { get; private set; }
        internal IAccount Account { get; private set; }
    }

    internal sealed class BackendDeviceTokenStore
    {
        /// <summary>
        /// The same entropy bytes must be passed to both Protect and Unprotect. If they differ,
        /// decryption of the stored file fails.
        /// </summary>
        private static readonly byte[] OptionalEntropy = Encoding.UTF8.GetBytes("AiAssistantLite.BackendDeviceToken.v1");
        private readonly string tokenPath;

        internal BackendDeviceTokenStore()
        {
            string directory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "AiAssistantLite",
                "identity");
            tokenPath = Path.Combine(directory, "email-device-token.bin");
        }

        /// <summary>
        /// A blank expected email returns null at once, so a caller cannot fall through to the
        /// version that skips the email check.
        /// </summary>
        internal BackendDeviceSession TryLoad(string expectedEmail)
        {
            if (string.IsNullOrWhiteSpace(expectedEmail))
            {
                return null;
            }

            return TryLoadCore(expectedEmail);
        }

        /// <summary>
        /// Passing null skips only the email comparison. Missing fields and expiry are still
        /// checked.
        /// </summary>
        internal BackendDeviceSession TryLoadAny()
        {
            return TryLoadCore(null);
        }

        private BackendDeviceSession TryLoadCore(string expectedEmail)
        {
            try
            {
                if (!File.Exists(tokenPath))
                {
                    return null;
                }

                byte[] encryptedBytes = File.ReadAllBytes(tokenPath);
                // CurrentUser scope means only the same Windows user can decrypt the file. For
                // anyone else it fails and ends up in the catch below.
                byte[] clearBytes = ProtectedData.Unprotect(
                    encryptedBytes,
                    OptionalEntropy,
                    DataProtectionScope.CurrentUser);
                string json = Encoding.UTF8.GetString(clearBytes);
                // The decrypted buffer is zeroed once it has been turned into a string.
                Array.Clear(clearBytes, 0, clearBytes.Length);

                BackendDeviceSession session = JsonConvert.DeserializeObject<BackendDeviceSession>(json);
                // A session is rejected when it is empty, lacks a token or email, belongs to a
                // different email (compared without case), or has expired. For example, a session
                // expiring one second ago is rejected. Every rejection deletes the file.
                if (session == null
                    || string.IsNullOrWhiteSpace(session.AccessToken)
                    || string.IsNullOrWhiteSpace(session.Email)
                    || (!string.IsNullOrWhiteSpace(expectedEmail)
                        && !string.Equals(session.Email, expectedEmail, StringComparison.OrdinalIgnoreCase))
                    || session.ExpiresAtUtc <= DateTime.UtcNow)
                {
                    Clear();
                    return null;
                }

                return session;
            }
            catch (Exception exception)
            {
                StartupDiagnostics.LogException("DeviceToken_Load_Failed", exception);
                return null;
            }
        }

        /// <summary>
        /// Encrypts the session for the current user and writes it to a temporary file first. The
        /// token path is touched only after that write has succeeded.
        /// </summary>
        internal void Save(BackendDeviceSession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            Directory.CreateDirectory(Path.GetDirectoryName(tokenPath));
            string json = JsonConvert.SerializeObject(session);
            byte[] clearBytes = Encoding.UTF8.GetBytes(json);
            byte[] encryptedBytes = null;
            try
            {
                encryptedBytes = ProtectedData.Protect(
                    clearBytes,
                    OptionalEntropy,
                    DataProtectionScope.CurrentUser);
                string temporaryPath = tokenPath + ".tmp";
                File.WriteAllBytes(temporaryPath, encryptedBytes);
                // File.Replace needs an existing target, so File.Move is used for the first save.
                if (File.Exists(tokenPath))
                {
                    File.Replace(temporaryPath, tokenPath, null);
                }
                else
                {
                    File.Move(temporaryPath, tokenPath);
                }
            }
            finally
            {
                // The plain and encrypted buffers are zeroed whether or not the write succeeded.
                Array.Clear(clearBytes, 0, clearBytes.Length);
                if (encryptedBytes != null)
                {
                    Array.Clear(encryptedBytes, 0, encryptedBytes.Length);
                }
            }
        }

        /// <summary>
        /// Deleting the file is best effort. A failure is logged and never thrown.
        /// </summary>
        internal void Clear()
        {
            try
            {
                if (File.Exists(tokenPath))
                {
                    File.Delete(tokenPath);
                }
            }
            catch (Exception exception)
            {
                StartupDiagnostics.LogException("DeviceToken_Clear_Failed", exception);
            }
        }
    }

    /// <summary>
    /// The persisted shape of a device session. Expiry and renewal times are stored as UTC.
    /// </summary>
    internal sealed class BackendDeviceSession
    {
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("expiresAtUtc")]
        public DateTime ExpiresAtUtc { get; set; }

        [JsonProperty("renewAfterUtc")]
        public DateTime RenewAfterUtc { get; set; }
    }

    /// <summary>
    /// Sign-in settings supplied to BackendAuthenticationClient. EmailAuthenticationEnabled stays
    /// null when the field is missing, so absent can be told apart from false.
    /// </summary>
    internal sealed class BackendPublicAuthenticationConfig
    {
        [JsonProperty("authority")]
        public string Authority { get; set; }

        [JsonProperty("clientId")]
        public string ClientId { get; set; }

        [JsonProperty("scope")]
        public string Scope { get; set; }

        [JsonProperty("graphScope")]
        public string GraphScope { get; set; }

        [JsonProperty("emailAuthenticationEnabled")]
        public bool? EmailAuthenticationEnabled { get; set; }
    }
}
