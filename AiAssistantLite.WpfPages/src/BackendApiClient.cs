/*
 * Talks to a backend over HTTPS, resolving every endpoint against one configured base address and
 * turning failures into BackendApiException. Each authorized operation first picks a bearer token
 * in AcquirePreferredAuthorizationAsync: a stored email-device session for the detected email,
 * otherwise a Microsoft token from BackendAuthenticationClient. Requests then go through
 * SendAuthorizedAsync. When a Microsoft token is answered 403 identity_not_linked, most operations
 * link the identity and retry that request once. State shared between calls is the cached public
 * authentication configuration, the normalized detected email that keys the device token store,
 * and the last authentication method used. AI calls use a separate client with a longer timeout
 * and may receive their answer as server-sent events.
 */
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AiAssistantLite
{
    /// <summary>
    /// Instances come only from CreateFromConfiguration, since the constructor is private. Every
    /// operation reads or updates the instance fields below, so one instance carries the sign-in
    /// state across calls.
    /// </summary>
    internal sealed class BackendApiClient
    {
        /// <summary>
        /// Shared by all instances and used for every non-AI request, including the unauthenticated
        /// configuration and email-code calls. The 20-second timeout makes a slow backend fail with
        /// an exception instead of waiting indefinitely.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        /// <summary>
        /// Used only by ExecuteAiAsync, whose requests may run much longer than ordinary calls, so
        /// it gets 120 seconds.
        /// </summary>
        private static readonly HttpClient AiHttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(120) };

        /// <summary>
        /// Always ends with exactly one slash (see CreateFromConfiguration), so relative paths such
        /// as api/license/status extend its path instead of replacing its last segment.
        /// </summary>
        private readonly Uri baseUri;
        private readonly BackendAuthenticationClient authenticationClient;
        private readonly BackendDeviceTokenStore deviceTokenStore;
        /// <summary>
        /// Serializes the first fetch of the authentication configuration so that concurrent
        /// callers trigger one request. It is taken nowhere else.
        /// </summary>
        private readonly SemaphoreSlim configurationLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Cached after the first valid fetch and kept for the lifetime of the instance. Null means
        /// it has not been fetched yet or the last fetch failed.
        /// </summary>
        private BackendPublicAuthenticationConfig authenticationConfiguration;
        /// <summary>
        /// Trimmed, lower-case email or null. It selects which stored device session TryLoad
        /// returns for every authorized call and for logout.
        /// </summary>
        private string detectedEmail;
        /// <summary>
        /// Remembers how the last authorization was obtained. It is reset to None whenever the
        /// device session is cleared or the detected email changes.
        /// </summary>
        private BackendAuthenticationMethod lastAuthenticationMethod;

        private BackendApiClient(Uri baseUri)
        {
            this.baseUri = baseUri;
            // Runs on every construction but changes a process-wide setting, so it also affects
            // other ServicePointManager-based connections in the process.
            EnsureTls12Enabled();
            authenticationClient = new BackendAuthenticationClient();
            deviceTokenStore = new BackendDeviceTokenStore();
        }

        internal void SetDetectedEmail(string email)
        {
            // Surrounding whitespace is trimmed and letters are lowered, so inputs that differ
            // only in case or padding map to the same store key. Blank input becomes null.
            var normalized = string.IsNullOrWhiteSpace(email)
                ? null
                : email.Trim().ToLowerInvariant();
            // A different email may belong to a different account, so the remembered method is
            // dropped. GetAuthenticationMethod then falls back to checking the store for the new
            // email.
            if (!string.Equals(detectedEmail, normalized, StringComparison.Ordinal))
            {
                lastAuthenticationMethod = BackendAuthenticationMethod.None;
            }

            detectedEmail = normalized;
        }

        internal bool HasStoredDeviceSession()
        {
            // Only reports whether a session for the current detected email can be loaded. Its
            // expiry and renewal time are not checked here.
            return deviceTokenStore.TryLoad(detectedEmail) != null;
        }

        internal BackendAuthenticationMethod GetAuthenticationMethod()
        {
            // The remembered method takes precedence over the store. EmailDevice is inferred from
            // the store only when nothing has been remembered since the last reset.
            if (lastAuthenticationMethod != BackendAuthenticationMethod.None)
            {
                return lastAuthenticationMethod;
            }

            return HasStoredDeviceSession()
                ? BackendAuthenticationMethod.EmailDevice
                : BackendAuthenticationMethod.None;
        }

        internal bool? GetEmailAuthenticationEnabled()
        {
            // Returns null until GetAuthenticationConfigurationAsync has cached a configuration,
            // and never triggers a fetch itself.
            return authenticationConfiguration?.EmailAuthenticationEnabled;
        }

        internal async Task<bool> GetEmailAuthenticationEnabledAsync(CancellationToken cancellationToken)
        {
            // Fetches and caches the configuration if needed, so it can throw BackendApiException
            // on a network or validation failure. A cached configuration always has
            // EmailAuthenticationEnabled set, so the comparison just yields that value.
            var configuration = await GetAuthenticationConfigurationAsync(cancellationToken).ConfigureAwait(false);
            return configuration.EmailAuthenticationEnabled == true;
        }

        private static void EnsureTls12Enabled()
        {
            try
            {
                // Only adds TLS 1.2 with a bitwise OR and keeps whatever protocols were already
                // enabled.
                if ((ServicePointManager.SecurityProtocol & SecurityProtocolType.Tls12) == 0)
                {
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                }
            }
            catch (Exception ex)
            {
                // A failure to change the protocol is logged and swallowed, so construction still
                // succeeds.
                StartupDiagnostics.LogException("Backend_TLS12_Enable_Failed", ex);
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the BackendApiBaseUrl app setting is missing, not
        /// absolute, not HTTPS, or carries user info. Callers must therefore handle a null client.
        /// </summary>
        internal static BackendApiClient CreateFromConfiguration()
        {
            if (!Uri.TryCreate(
                ConfigurationManager.AppSettings["BackendApiBaseUrl"],
                UriKind.Absolute,
                out var baseUri) ||
                !string.Equals(baseUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) ||
                !string.IsNullOrEmpty(baseUri.UserInfo))
            {
                return null;
            }

            // TrimEnd removes every trailing slash and then exactly one is added, so a base path
            // ending in /v1, /v1/ or /v1// becomes /v1/. new Uri(baseUri, "api/auth/config") then
            // resolves to /v1/api/auth/config. Without the slash, the v1 segment would be
            // replaced.
            return new BackendApiClient(
                new Uri(baseUri.AbsoluteUri.TrimEnd('/') + "/"));
        }

        /// <summary>
        /// Explicit Microsoft sign-in path. Interactive prompts are allowed, and the method is
        /// recorded as Microsoft before the backend has accepted the token.
        /// </summary>
        internal async Task<BackendLicenseStatus> AuthenticateAndSynchronizeAsync(
            string appVersion,
            System.Collections.Generic.IReadOnlyList<StartupDiagnostics.StartupDiagnosticRecord> diagnostics,
            CancellationToken cancellationToken)
        {
            var configuration = await GetAuthenticationConfigurationAsync(cancellationToken).ConfigureAwait(false);
            // May show a Microsoft sign-in prompt. MSAL exceptions are not translated here, unlike
            // in AcquirePreferredAuthorizationAsync, so they reach the caller as they are.
            var apiToken = await authenticationClient.AcquireTokenAsync(
                    configuration,
                    configuration.Scope,
                    allowInteractive: true,
                    cancellationToken: cancellationToken)
                .ConfigureAwait(false);
            lastAuthenticationMethod = BackendAuthenticationMethod.Microsoft;

            return await SynchronizeAsync(
                    apiToken.AccessToken,
                    isMicrosoftIdentity: true,
                    configuration,
                    apiToken,
                    appVersion,
                    diagnostics,
                    cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Uses whatever AcquirePreferredAuthorizationAsync chooses, without any interactive
        /// prompt.
        /// </summary>
        internal async Task<BackendLicenseStatus> SynchronizeWithStoredSessionAsync(
            string appVersion,
            System.Collections.Generic.IReadOnlyList<StartupDiagnostics.StartupDiagnosticRecord> diagnostics,
            CancellationToken cancellationToken)
        {
            var authorization = await AcquirePreferredAuthorizationAsync(cancellationToken).ConfigureAwait(false);

            // A null MicrosoftToken marks a device session. A 401 then clears the store, while a
            // Microsoft token gets the identity-link retry instead.
            return await SynchronizeAsync(
                    authorization.AccessToken,
                    isMicrosoftIdentity: authorization.MicrosoftToken != null,
                    authorization.Configuration,
                    authorization.MicrosoftToken,
                    appVersion,
                    diagnostics,
                    cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Returns false without sending anything when no device session is stored for any email.
        /// Otherwise it uploads with that token without renewing it. An upload failure is thrown
        /// rather than reported as false.
        /// </summary>
        internal async Task<bool> TryUploadDiagnosticsWithStoredDeviceSessionAsync(
            string appVersion,
            System.Collections.Generic.IReadOnlyList<StartupDiagnostics.StartupDiagnosticRecord> diagnostics,
            CancellationToken cancellationToken)
        {
            var session = deviceTokenStore.TryLoadAny();
            if (session == null)
            {
                return false;
            }

            await UploadDiagnosticsAsync(session.AccessToken, appVersion, diagnostics, cancellationToken)
                .ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Shared by the three synchronize entry points. It reads the license status, handles the
        /// two failures specific to the token kind, then saves client state and uploads
        /// diagnostics, and returns the license only after both of those succeed. configuration and
        /// microsoftToken are used only on the identity-link branch, so they may be null for device
        /// tokens.
        /// </summary>
        private async Task<BackendLicenseStatus> SynchronizeAsync(
            string accessToken,
            bool isMicrosoftIdentity,
            BackendPublicAuthenticationConfig configuration,
            BackendAccessToken microsoftToken,
            string appVersion,
            System.Collections.Generic.IReadOnlyList<StartupDiagnostics.StartupDiagnosticRecord> diagnostics,
            CancellationToken cancellationToken)
        {
            var licenseResponse = await SendAuthorizedAsync(
                    HttpMethod.Get,
                    "api/license/status",
                    accessToken,
                    content: null,
                    cancellationToken)
                .ConfigureAwait(false);
            // A device token rejected with 401 cannot be recovered here. The store is cleared so
            // later calls stop offering the token, and the caller gets device_session_expired so
            // it can ask for the email code again.
            if (!isMicrosoftIdentity &&
                licenseResponse.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Disposed before throwing because the caller never receives this response.
                licenseResponse.Dispose();
                deviceTokenStore.Clear();
                lastAuthenticationMethod = BackendAuthenticationMethod.None;
                throw new BackendApiException(
                    "Sesja urządzenia wygasła. Potwierdź ponownie adres e-mail.",
                    HttpStatusCode.Unauthorized,
                    "device_session_expired");
            }

            // Short-circuit evaluation means HasErrorCodeAsync runs only after the status checks
            // pass, so the body is read just for 403 responses to a Microsoft token.
            if (isMicrosoftIdentity &&
                licenseResponse.StatusCode == HttpStatusCode.Forbidden &&
                await HasErrorCodeAsync(licenseResponse, "identity_not_linked").ConfigureAwait(false))
            {
                licenseResponse.Dispose();
                // Linking may prompt interactively. The retry below reuses the same access token
                // and happens only once, so a second 403 reaches EnsureSuccessAsync and is thrown.
                await LinkMicrosoftIdentityAsync(configuration, microsoftToken, cancellationToken).ConfigureAwait(false);
                licenseResponse = await SendAuthorizedAsync(
                        HttpMethod.Get,
                        "api/license/status",
                        accessToken,
                        content: null,
                        cancellationToken)
                    .ConfigureAwait(false);
            }

            // Disposes whichever response is current, either the first one or the retry.
            using (licenseResponse)
            {
                await EnsureSuccessAsync(licenseResponse).ConfigureAwait(false);
                var licenseJson = await licenseResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                // A body that is literally null deserializes to null and is rejected. Other
                // missing fields pass through with their default values.
                var license = JsonConvert.DeserializeObject<BackendLicenseStatus>(licenseJson);
                if (license == null)
                {
                    throw new BackendApiException("Backend zwrócił nieprawidłowy status licencji.");
                }

                // Sent only after the license has parsed. If either of these calls fails, the
                // exception propagates and the parsed license is discarded.
                await SaveClientStateAsync(accessToken, appVersion, cancellationToken).ConfigureAwait(false);
                await UploadDiagnosticsAsync(accessToken, appVersion, diagnostics, cancellationToken)
                    .ConfigureAwait(false);
                return license;
            }
        }

        /// <summary>
        /// Same flow as SynchronizeAsync without the diagnostics upload, except that a rejected
        /// device session is handled by ThrowIfDeviceSessionRejected.
        /// </summary>
        internal async Task<BackendLicenseStatus> GetLicenseStatusAsync(
            string appVersion,
            CancellationToken cancellationToken)
        {
            var authorization = await AcquirePreferredAuthorizationAsync(cancellationToken).ConfigureAwait(false);
            var response = await SendAuthorizedAsync(
                    HttpMethod.Get,
                    "api/license/status",
                    authorization.AccessToken,
                    content: null,
                    cancellationToken)
                .ConfigureAwait(false);
            // Must run before the 403 check. It throws for a 401 on a device token and otherwise
            // returns, leaving the response open for the checks below.
            ThrowIfDeviceSessionRejected(response, authorization);
            if (response.StatusCode == HttpStatusCode.Forbidden &&
                authorization.MicrosoftToken != null &&
                await HasErrorCodeAsync(response, "identity_not_linked").ConfigureAwait(false))
            {
                response.Dispose();
                await LinkMicrosoftIdentityAsync(
                        authorization.Configuration,
                        authorization.MicrosoftToken,
                        cancellationToken)
                    .ConfigureAwait(false);
                response = await SendAuthorizedAsync(
                        HttpMethod.Get,
                        "api/license/status",
                        authorization.AccessToken,
                        content: null,
                        cancellationToken)
                    .ConfigureAwait(false);
            }

            using (response)
            {
                await EnsureSuccessAsync(response).ConfigureAwait(false);
                var licenseJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var license = JsonConvert.DeserializeObject<BackendLicenseStatus>(licenseJson);
                if (license == null)
                {
                    throw new BackendApiException("Backend zwrócił nieprawidłowy status licencji.");
                }

                // Client state is saved on every status read, so a failing state call makes this
                // method throw even when the license itself is valid.
                await SaveClientStateAsync(authorization.AccessToken, appVersion, cancellationToken)
                    .ConfigureAwait(false);
                return license;
            }
        }

        /// <summary>
        /// There is no identity-link retry here: a 403 on a Microsoft token goes straight to
        /// EnsureSuccessAsync. Client state is not saved either.
        /// </summary>
        internal async Task<BackendLicenseStatus> ActivatePromotionalCodeAsync(
            string code,
            CancellationToken cancellationToken)
        {
            var authorization = await AcquirePreferredAuthorizationAsync(cancellationToken).ConfigureAwait(false);
            using (var response = await SendAuthorizedAsync(
                    HttpMethod.Post,
                    "api/license/promotional-code",
                    authorization.AccessToken,
                    CreateJsonContent(new { code }),
                    cancellationToken)
                .ConfigureAwait(false))
            {
                // ThrowIfDeviceSessionRejected disposes the response before it throws, and the
                // using block disposes it again, which has no further effect.
                ThrowIfDeviceSessionRejected(response, authorization);
                await EnsureSuccessAsync(response).ConfigureAwait(false);
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var license = JsonConvert.DeserializeObject<BackendLicenseStatus>(json);
                if (license == null)
                {
                    throw new BackendApiException("Backend zwrócił nieprawidłowy status licencji promocyjnej.");
                }

                return license;
            }
        }

        /// <summary>
        /// Unauthenticated request. Through SetDetectedEmail it also resets
        /// lastAuthenticationMethod when the email differs, and it sends the normalized email
        /// rather than the raw argument.
        /// </summary>
        internal async Task<BackendEmailChallengeResponse> RequestEmailVerificationCodeAsync(
            string email,
            string appVersion,
            CancellationToken cancellationToken)
        {
            SetDetectedEmail(email);
            using (var response = await HttpClient.PostAsync(
                    new Uri(baseUri, "api/auth/email/request-code"),
                    CreateJsonContent(new
                    {
                        email = detectedEmail,
                        appVersion
                    }),
                    cancellationToken)
                .ConfigureAwait(false))
            {
                await EnsureSuccessAsync(response).ConfigureAwait(false);
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var challenge = JsonConvert.DeserializeObject<BackendEmailChallengeResponse>(json);
                // VerifyEmailCodeAndSynchronizeAsync needs a ChallengeId, so a response without
                // one is rejected here.
                if (challenge == null || string.IsNullOrWhiteSpace(challenge.ChallengeId))
                {
                    throw new BackendApiException("Backend zwrócił nieprawidłowe potwierdzenie wysłania kodu.");
                }

                return challenge;
            }
        }

        /// <summary>
        /// Second step of the email flow. The ChallengeId from RequestEmailVerificationCodeAsync
        /// and the user's code are exchanged for a device token, which is stored and then used to
        /// synchronize.
        /// </summary>
        internal async Task<BackendLicenseStatus> VerifyEmailCodeAndSynchronizeAsync(
            string email,
            string challengeId,
            string code,
            string appVersion,
            System.Collections.Generic.IReadOnlyList<StartupDiagnostics.StartupDiagnosticRecord> diagnostics,
            CancellationToken cancellationToken)
        {
            SetDetectedEmail(email);
            using (var response = await HttpClient.PostAsync(
                    new Uri(baseUri, "api/auth/email/verify-code"),
                    CreateJsonContent(new
                    {
                        email = detectedEmail,
                        challengeId,
                        code,
                        client = "Outlook Classic",
                        appVersion
                    }),
                    cancellationToken)
                .ConfigureAwait(false))
            {
                await EnsureSuccessAsync(response).ConfigureAwait(false);
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var deviceResponse = JsonConvert.DeserializeObject<BackendDeviceTokenResponse>(json);
                // All four checks must pass before anything is stored. An ExpiresAt at or before
                // the current UTC time counts as invalid.
                if (deviceResponse == null ||
                    string.IsNullOrWhiteSpace(deviceResponse.AccessToken) ||
                    string.IsNullOrWhiteSpace(deviceResponse.Email) ||
                    deviceResponse.ExpiresAt <= DateTime.UtcNow)
                {
                    throw new BackendApiException("Backend zwrócił nieprawidłową sesję urządzenia.");
                }

                // Stored before synchronizing, so the session remains even if a later call such as
                // saving client state fails. A 401 in SynchronizeAsync clears it again.
                deviceTokenStore.Save(CreateDeviceSession(deviceResponse));
                lastAuthenticationMethod = BackendAuthenticationMethod.EmailDevice;
                return await SynchronizeAsync(
                        deviceResponse.AccessToken,
                        isMicrosoftIdentity: false,
                        configuration: null,
                        microsoftToken: null,
                        appVersion,
                        diagnostics,
                        cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Does nothing when no session exists for the detected email. Otherwise the finally block
        /// clears the local session whatever happens to the request, including cancellation or
        /// network failure, which still propagate afterwards.
        /// </summary>
        internal async Task LogoutDeviceAsync(CancellationToken cancellationToken)
        {
            var session = deviceTokenStore.TryLoad(detectedEmail);
            if (session == null)
            {
                return;
            }

            try
            {
                using (var response = await SendAuthorizedAsync(
                        HttpMethod.Post,
                        "api/auth/email/logout",
                        session.AccessToken,
                        content: null,
                        cancellationToken)
                    .ConfigureAwait(false))
                {
                    // A 401 means the server already treats the token as invalid, which is the
                    // goal of logout, so it is not an error. Other failures are thrown after the
                    // local cleanup.
                    if (response.StatusCode != HttpStatusCode.Unauthorized)
                    {
                        await EnsureSuccessAsync(response).ConfigureAwait(false);
                    }
                }
            }
            finally
            {
                deviceTokenStore.Clear();
                lastAuthenticationMethod = BackendAuthenticationMethod.None;
            }
        }

        internal async Task<BackendCheckoutResponse> CreatePaddleCheckoutAsync(
            string appVersion,
            string locale,
            CancellationToken cancellationToken)
        {
            // Unlike the other authorized operations, checkout may prompt a Microsoft sign-in when
            // no device session exists.
            var authorization = await AcquirePreferredAuthorizationAsync(
                    cancellationToken,
                    interactiveMicrosoftSignIn: true)
                .ConfigureAwait(false);
            var response = await SendAuthorizedAsync(
                    HttpMethod.Post,
                    "api/billing/paddle/checkout",
                    authorization.AccessToken,
                    CreateJsonContent(new { locale, appVersion }),
                    cancellationToken)
                .ConfigureAwait(false);
            ThrowIfDeviceSessionRejected(response, authorization);
            if (response.StatusCode == HttpStatusCode.Forbidden &&
                authorization.MicrosoftToken != null &&
                await HasErrorCodeAsync(response, "identity_not_linked").ConfigureAwait(false))
            {
                response.Dispose();
                await LinkMicrosoftIdentityAsync(
                        authorization.Configuration,
                        authorization.MicrosoftToken,
                        cancellationToken)
                    .ConfigureAwait(false);
                // A fresh JSON content is built for the retry because the first one was attached
                // to the first request, which SendAuthorizedAsync disposes.
                response = await SendAuthorizedAsync(
                        HttpMethod.Post,
                        "api/billing/paddle/checkout",
                        authorization.AccessToken,
                        CreateJsonContent(new { locale, appVersion }),
                        cancellationToken)
                    .ConfigureAwait(false);
            }

            using (response)
            {
                await EnsureSuccessAsync(response).ConfigureAwait(false);
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var checkout = JsonConvert.DeserializeObject<BackendCheckoutResponse>(json);
                if (checkout == null)
                {
                    throw new BackendApiException("Backend zwrócił nieprawidłową odpowiedź checkoutu.");
                }

                // A missing or blank CheckoutUrl is accepted as it is. A present one must be an
                // absolute HTTPS URL without user info, or the whole response is rejected.
                if (!string.IsNullOrWhiteSpace(checkout.CheckoutUrl) &&
                    (!Uri.TryCreate(checkout.CheckoutUrl, UriKind.Absolute, out var checkoutUri) ||
                        !string.Equals(checkoutUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) ||
                        !string.IsNullOrEmpty(checkoutUri.UserInfo)))
                {
                    throw new BackendApiException("Backend zwrócił nieprawidłowy adres checkoutu.");
                }

                return checkout;
            }
        }

        /// <summary>
        /// The four AI wrappers differ only in endpoint and body fields. onDelta receives streamed
        /// text pieces and may be null.
        /// </summary>
        internal Task<BackendAiTextResponse> SummarizeAsync(
            string content,
            string outputLanguage,
            string summaryDetailMode,
            Action<string> onDelta,
            CancellationToken cancellationToken)
        {
            return ExecuteAiAsync("api/ai/summarize", new
            {
                content,
                outputLanguage,
                summaryDetailMode
            }, onDelta, cancellationToken);
        }

        internal Task<BackendAiTextResponse> TranslateAsync(
            string content,
            string targetLanguage,
            Action<string> onDelta,
            CancellationToken cancellationToken)
        {
            return ExecuteAiAsync("api/ai/translate", new
            {
                content,
                targetLanguage
            }, onDelta, cancellationToken);
        }

        internal Task<BackendAiTextResponse> SecurityCheckAsync(
            string content,
            string outputLanguage,
            Action<string> onDelta,
            CancellationToken cancellationToken)
        {
            return ExecuteAiAsync("api/ai/security-check", new
            {
                content,
                outputLanguage
            }, onDelta, cancellationToken);
        }

        /// <summary>
        /// images defaults to null and is then serialized as a null field, because the default
        /// Newtonsoft settings include null values.
        /// </summary>
        internal Task<BackendAiTextResponse> CreateReplyDraftAsync(
            string content,
            string outputLanguage,
            string draftMode,
            string additionalInstructions,
            Action<string> onDelta,
            CancellationToken cancellationToken,
            System.Collections.Generic.IReadOnlyList<string> images = null)
        {
            return ExecuteAiAsync("api/ai/reply-draft", new
            {
                content,
                outputLanguage,
                draftMode,
                additionalInstructions,
                images
            }, onDelta, cancellationToken);
        }

        /// <summary>
        /// Sends through AiHttpClient and asks for text/event-stream. The server may answer with a
        /// stream, handled by ReadAiEventStreamAsync, or with a single JSON body. The identity-link
        /// retry serializes requestBody again into new content.
        /// </summary>
        private async Task<BackendAiTextResponse> ExecuteAiAsync(
            string relativePath,
            object requestBody,
            Action<string> onDelta,
            CancellationToken cancellationToken)
        {
            if (requestBody == null)
            {
                throw new ArgumentNullException(nameof(requestBody));
            }

            var authorization = await AcquirePreferredAuthorizationAsync(cancellationToken).ConfigureAwait(false);
            var response = await SendAuthorizedAsync(
                    AiHttpClient,
                    HttpMethod.Post,
                    relativePath,
                    authorization.AccessToken,
                    CreateJsonContent(requestBody),
                    cancellationToken,
                    acceptEventStream: true)
                .ConfigureAwait(false);
            ThrowIfDeviceSessionRejected(response, authorization);
            if (response.StatusCode == HttpStatusCode.Forbidden &&
                authorization.MicrosoftToken != null &&
                await HasErrorCodeAsync(response, "identity_not_linked").ConfigureAwait(false))
            {
                response.Dispose();
                await LinkMicrosoftIdentityAsync(
                        authorization.Configuration,
                        authorization.MicrosoftToken,
                        cancellationToken)
                    .ConfigureAwait(false);
                response = await SendAuthorizedAsync(
                        AiHttpClient,
                        HttpMethod.Post,
                        relativePath,
                        authorization.AccessToken,
                        CreateJsonContent(requestBody),
                        cancellationToken,
                        acceptEventStream: true)
                    .ConfigureAwait(false);
            }

            using (response)
            {
                await EnsureSuccessAsync(response).ConfigureAwait(false);
                // Parsing is chosen by the media type of the response, not by what was requested.
                // A missing Content-Type falls through to the JSON path.
                if (response.Content.Headers.ContentType != null &&
                    string.Equals(
                        response.Content.Headers.ContentType.MediaType,
                        "text/event-stream",
                        StringComparison.OrdinalIgnoreCase))
                {
                    return await ReadAiEventStreamAsync(response, onDelta, cancellationToken).ConfigureAwait(false);
                }

                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var aiResponse = JsonConvert.DeserializeObject<BackendAiTextResponse>(json);
                // Same validity rule as the streamed completed event: non-blank Text and a
                // non-null Usage.
                if (aiResponse == null ||
                    string.IsNullOrWhiteSpace(aiResponse.Text) ||
                    aiResponse.Usage == null)
                {
                    throw new BackendApiException("Backend zwrócił nieprawidłową odpowiedź AI.");
                }

                return aiResponse;
            }
        }

        /// <summary>
        /// Decides the bearer token for every authorized operation. A device session for the
        /// detected email comes first and is renewed once its RenewAfterUtc has passed. Otherwise a
        /// Microsoft token is requested, interactively only when interactiveMicrosoftSignIn is
        /// true. The returned BackendAuthorization has a null MicrosoftToken for device sessions,
        /// which is how callers tell the two kinds apart.
        /// </summary>
        private async Task<BackendAuthorization> AcquirePreferredAuthorizationAsync(
            CancellationToken cancellationToken,
            bool interactiveMicrosoftSignIn = false)
        {
            var session = deviceTokenStore.TryLoad(detectedEmail);
            if (session != null)
            {
                // Renewal is attempted on the first use at or after RenewAfterUtc. A refresh that
                // fails for any reason other than 401 keeps the old token in use.
                if (session.RenewAfterUtc <= DateTime.UtcNow)
                {
                    session = await TryRefreshDeviceSessionAsync(session, cancellationToken)
                        .ConfigureAwait(false);
                }

                if (session != null)
                {
                    lastAuthenticationMethod = BackendAuthenticationMethod.EmailDevice;
                    // Configuration and the Microsoft token stay null, so the identity-link
                    // branches in callers never fire for device sessions.
                    return new BackendAuthorization(session.AccessToken, null, null);
                }
            }

            BackendPublicAuthenticationConfig configuration;
            try
            {
                // Reaching this point means there is no usable device session, so a Microsoft
                // token is the only option left.
                configuration = await GetAuthenticationConfigurationAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (BackendApiException ex)
                when (string.Equals(
                    ex.ErrorCode,
                    "authentication_configuration_missing",
                    StringComparison.Ordinal))
            {
                // When the server reports that no Microsoft sign-in is configured, the caller is
                // asked to verify by email instead of seeing a configuration error.
                throw new BackendApiException(
                    "Adres e-mail wymaga jednorazowego potwierdzenia.",
                    HttpStatusCode.Unauthorized,
                    "email_verification_required");
            }

            BackendAccessToken microsoftToken;
            try
            {
                // May return null, which falls through to email_verification_required below. Any
                // prompt appears only when interactiveMicrosoftSignIn is true.
                microsoftToken = await authenticationClient.AcquireTokenAsync(
                        configuration,
                        configuration.Scope,
                        interactiveMicrosoftSignIn,
                        cancellationToken: cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (Microsoft.Identity.Client.MsalClientException ex)
                when (string.Equals(
                    ex.ErrorCode,
                    "authentication_canceled",
                    StringComparison.OrdinalIgnoreCase))
            {
                // A canceled sign-in becomes OperationCanceledException, matched
                // case-insensitively on the MSAL error code. This catch must stay before the
                // MsalException one because MsalClientException derives from it.
                throw new OperationCanceledException("Logowanie Microsoft zostało anulowane.", ex);
            }
            catch (Microsoft.Identity.Client.MsalException ex)
            {
                // Any other MSAL failure is logged by exception type name only and becomes a
                // BackendApiException with status 503 and its own error code.
                StartupDiagnostics.LogEvent("Backend_MicrosoftAuthentication_Unavailable_" + ex.GetType().Name);
                throw new BackendApiException(
                    "Logowanie Microsoft jest obecnie niedostępne.",
                    HttpStatusCode.ServiceUnavailable,
                    "microsoft_authentication_unavailable");
            }

            if (microsoftToken != null)
            {
                lastAuthenticationMethod = BackendAuthenticationMethod.Microsoft;
                return new BackendAuthorization(microsoftToken.AccessToken, configuration, microsoftToken);
            }

            // Reached when no device session exists and no Microsoft token was obtained.
            throw new BackendApiException(
                "Adres e-mail wymaga jednorazowego potwierdzenia.",
                HttpStatusCode.Unauthorized,
                "email_verification_required");
        }

        /// <summary>
        /// Returns null only after a 401, having cleared the store and the remembered method. On
        /// any other failure, or when the body has no access token, it returns the original session
        /// so the caller keeps using the old token. Only a successful response with a token
        /// replaces the stored session.
        /// </summary>
        private async Task<BackendDeviceSession> TryRefreshDeviceSessionAsync(
            BackendDeviceSession session,
            CancellationToken cancellationToken)
        {
            using (var response = await SendAuthorizedAsync(
                    HttpMethod.Post,
                    "api/auth/email/refresh",
                    session.AccessToken,
                    content: null,
                    cancellationToken)
                .ConfigureAwait(false))
            {
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    deviceTokenStore.Clear();
                    lastAuthenticationMethod = BackendAuthenticationMethod.None;
                    return null;
                }

                // Failures such as a server error are not surfaced. Since RenewAfterUtc is
                // unchanged, the next authorized call tries to renew again.
                if (!response.IsSuccessStatusCode)
                {
                    return session;
                }

                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var refreshed = JsonConvert.DeserializeObject<BackendDeviceTokenResponse>(json);
                if (refreshed == null || string.IsNullOrWhiteSpace(refreshed.AccessToken))
                {
                    return session;
                }

                // The new session gets a RenewAfterUtc counted from now and replaces the stored
                // one.
                var updated = CreateDeviceSession(refreshed);
                deviceTokenStore.Save(updated);
                return updated;
            }
        }

        /// <summary>
        /// Only acts on responses to device tokens; a 401 on a Microsoft token is left for
        /// EnsureSuccessAsync. When it matches, the response is disposed here, so callers must not
        /// use it after this throws.
        /// </summary>
        private void ThrowIfDeviceSessionRejected(
            HttpResponseMessage response,
            BackendAuthorization authorization)
        {
            if (authorization.MicrosoftToken != null ||
                response.StatusCode != HttpStatusCode.Unauthorized)
            {
                return;
            }

            response.Dispose();
            deviceTokenStore.Clear();
            lastAuthenticationMethod = BackendAuthenticationMethod.None;
            throw new BackendApiException(
                "Sesja urządzenia wygasła. Potwierdź ponownie adres e-mail.",
                HttpStatusCode.Unauthorized,
                "device_session_expired");
        }

        private static BackendDeviceSession CreateDeviceSession(BackendDeviceTokenResponse response)
        {
            // The email is normalized the same way as in SetDetectedEmail so store lookups match.
            // Example: RenewAfterDays 7 schedules renewal seven days from now, while 0 or a
            // negative value is raised to one day, so renewal is always at least a day away.
            return new BackendDeviceSession
            {
                AccessToken = response.AccessToken,
                Email = response.Email.Trim().ToLowerInvariant(),
                ExpiresAtUtc = response.ExpiresAt.ToUniversalTime(),
                RenewAfterUtc = DateTime.UtcNow.AddDays(Math.Max(1, response.RenewAfterDays))
            };
        }

        /// <summary>
        /// Requests a token for GraphScope for the same account as the API token, possibly
        /// interactively, and posts it to the identity-link endpoint authorized by the API token.
        /// Any failure throws, so the caller's retry never happens.
        /// </summary>
        private async Task LinkMicrosoftIdentityAsync(
            BackendPublicAuthenticationConfig configuration,
            BackendAccessToken apiToken,
            CancellationToken cancellationToken)
        {
            var microsoftToken = await authenticationClient.AcquireTokenAsync(
                    configuration,
                    configuration.GraphScope,
                    allowInteractive: true,
                    account: apiToken.Account,
                    cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            using (var content = CreateJsonContent(new { accessToken = microsoftToken.AccessToken }))
            using (var response = await SendAuthorizedAsync(
                    HttpMethod.Post,
                    "api/identity/link/microsoft",
                    apiToken.AccessToken,
                    content,
                    cancellationToken)
                .ConfigureAwait(false))
            {
                await EnsureSuccessAsync(response).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reports the running app version with PUT. Called after every successful license read.
        /// </summary>
        private async Task SaveClientStateAsync(
            string accessToken,
            string appVersion,
            CancellationToken cancellationToken)
        {
            using (var response = await SendAuthorizedAsync(
                    HttpMethod.Put,
                    "api/client/state",
                    accessToken,
                    CreateJsonContent(new { appVersion }),
                    cancellationToken)
                .ConfigureAwait(false))
            {
                await EnsureSuccessAsync(response).ConfigureAwait(false);
            }
        }

        private async Task UploadDiagnosticsAsync(
            string accessToken,
            string appVersion,
            System.Collections.Generic.IReadOnlyList<StartupDiagnostics.StartupDiagnosticRecord> diagnostics,
            CancellationToken cancellationToken)
        {
            // A null or empty list sends nothing and counts as success.
            if (diagnostics == null || diagnostics.Count == 0)
            {
                return;
            }

            // At most 200 records are sent per call: with 350 in the list, the first 200 in list
            // order are sent and the rest are left out of this upload. Timestamps are converted to
            // UTC and written in round-trip ISO 8601 form with invariant culture, and a missing
            // EventUtc is sent as null.
            var records = diagnostics
                .Take(200)
                .Select(record => new
                {
                    eventUtc = record.EventUtc?.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture),
                    eventName = record.EventName,
                    durationMs = record.DurationMs,
                    sessionMs = record.SessionMs,
                    errorType = record.ErrorType,
                    logLineHash = record.LogLineHash
                })
                .ToArray();
            using (var content = CreateJsonContent(new { appVersion, records }))
            using (
                var response = await SendAuthorizedAsync(
                        HttpMethod.Post,
                        "api/client/startup-diagnostics",
                        accessToken,
                        content,
                        cancellationToken)
                    .ConfigureAwait(false))
            {
                await EnsureSuccessAsync(response).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Double-checked cache. The unlocked read skips the semaphore once a configuration exists,
        /// and the second check inside the lock stops callers that were waiting from fetching
        /// again. A failed or invalid fetch throws and leaves the cache empty, so the next call
        /// tries again.
        /// </summary>
        private async Task<BackendPublicAuthenticationConfig> GetAuthenticationConfigurationAsync(
            CancellationToken cancellationToken)
        {
            if (authenticationConfiguration != null)
            {
                return authenticationConfiguration;
            }

            // WaitAsync is outside the try, so cancellation while waiting throws without reaching
            // the Release in finally, and no slot was taken.
            await configurationLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                if (authenticationConfiguration != null)
                {
                    return authenticationConfiguration;
                }

                // Unauthenticated call on the 20-second client.
                using (var response = await HttpClient.GetAsync(
                        new Uri(baseUri, "api/auth/config"),
                        cancellationToken)
                    .ConfigureAwait(false))
                {
                    await EnsureSuccessAsync(response).ConfigureAwait(false);
                    var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var configuration = JsonConvert.DeserializeObject<BackendPublicAuthenticationConfig>(json);
                    // Checks every field the sign-in code uses. ClientId must parse as a GUID.
                    // Authority must be an absolute HTTPS URI without user info. Scope must be an
                    // absolute URI without user info, with any scheme. GraphScope must be
                    // non-blank, and EmailAuthenticationEnabled must be present. Any failure
                    // rejects the whole configuration.
                    if (configuration == null ||
                        !Guid.TryParse(configuration.ClientId, out _) ||
                        !Uri.TryCreate(configuration.Authority, UriKind.Absolute, out var authorityUri) ||
                        !string.Equals(authorityUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) ||
                        !string.IsNullOrEmpty(authorityUri.UserInfo) ||
                        !Uri.TryCreate(configuration.Scope, UriKind.Absolute, out var scopeUri) ||
                        !string.IsNullOrEmpty(scopeUri.UserInfo) ||
                        string.IsNullOrWhiteSpace(configuration.GraphScope) ||
                        !configuration.EmailAuthenticationEnabled.HasValue)
                    {
                        throw new BackendApiException("Publiczna konfiguracja logowania jest nieprawidłowa.");
                    }

                    authenticationConfiguration = configuration;
                    return authenticationConfiguration;
                }
            }
            finally
            {
                // Runs on every path after a successful wait, including exceptions from the fetch
                // or the validation.
                configurationLock.Release();
            }
        }

        /// <summary>
        /// Overload that always uses the 20-second client and adds no event-stream Accept header.
        /// </summary>
        private async Task<HttpResponseMessage> SendAuthorizedAsync(
            HttpMethod method,
            string relativePath,
            string accessToken,
            HttpContent content,
            CancellationToken cancellationToken)
        {
            return await SendAuthorizedAsync(
                    HttpClient,
                    method,
                    relativePath,
                    accessToken,
                    content,
                    cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a bearer-authorized request relative to baseUri. The response is returned as soon
        /// as its headers arrive, with the body unread, so each caller owns it and must dispose it.
        /// This is what lets ReadAiEventStreamAsync consume the body as it arrives. Disposing the
        /// request when this method returns also disposes the content passed in.
        /// </summary>
        private async Task<HttpResponseMessage> SendAuthorizedAsync(
            HttpClient client,
            HttpMethod method,
            string relativePath,
            string accessToken,
            HttpContent content,
            CancellationToken cancellationToken,
            bool acceptEventStream = false)
        {
            using (var request = new HttpRequestMessage(method, new Uri(baseUri, relativePath)))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                if (acceptEventStream)
                {
                    // Added only for AI calls. The server may still answer with JSON, which
                    // ExecuteAiAsync checks for.
                    request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/event-stream"));
                }
                request.Content = content;
                return await client.SendAsync(
                        request,
                        HttpCompletionOption.ResponseHeadersRead,
                        cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Parses server-sent events line by line: an event: line sets the name, a data: line sets
        /// the payload, and a blank line dispatches the pending event. A delta event is forwarded
        /// to onDelta, completed returns the final response, and error throws with the server's
        /// message and code. Events with other names or blank data are dropped, and a stream that
        /// ends before completed is an error.
        /// </summary>
        private static async Task<BackendAiTextResponse> ReadAiEventStreamAsync(
            HttpResponseMessage response,
            Action<string> onDelta,
            CancellationToken cancellationToken)
        {
            try
            {
                // The reader uses UTF-8 with byte-order-mark detection and a 4096-character
                // buffer. leaveOpen is false, so disposing the reader also closes the stream.
                using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, false))
                using (cancellationToken.Register(() =>
                {
                    // ReadLineAsync takes no token, so cancellation disposes the stream to make a
                    // pending read end. Errors from that disposal are swallowed because the
                    // callback runs inside the code that requested cancellation.
                    try { stream.Dispose(); }
                    catch (Exception) { }
                }))
                {
                    string eventName = null;
                    string data = null;
                    while (true)
                    {
                        // Checked both before and after each read, because a read ended by
                        // disposal may either return or throw; in both cases cancellation takes
                        // precedence.
                        cancellationToken.ThrowIfCancellationRequested();
                        var line = await reader.ReadLineAsync().ConfigureAwait(false);
                        cancellationToken.ThrowIfCancellationRequested();
                        // The server closed the stream, which leads to the interrupted-stream
                        // exception after the loop.
                        if (line == null)
                        {
                            break;
                        }

                        // A blank line ends one event. Example: an event: delta line, then a data:
                        // line carrying a delta payload, then a blank line calls onDelta once with
                        // that delta text.
                        if (line.Length == 0)
                        {
                            if (!string.IsNullOrWhiteSpace(data))
                            {
                                if (string.Equals(eventName, "delta", StringComparison.Ordinal))
                                {
                                    var deltaEvent = JsonConvert.DeserializeObject<BackendAiDeltaEvent>(data);
                                    // Empty deltas are skipped, and a JSON null payload gives a
                                    // null event that is skipped too.
                                    if (!string.IsNullOrEmpty(deltaEvent?.Delta))
                                    {
                                        onDelta?.Invoke(deltaEvent.Delta);
                                    }
                                }
                                else if (string.Equals(eventName, "completed", StringComparison.Ordinal))
                                {
                                    var completed = JsonConvert.DeserializeObject<BackendAiTextResponse>(data);
                                    if (completed == null ||
                                        string.IsNullOrWhiteSpace(completed.Text) ||
                                        completed.Usage == null)
                                    {
                                        throw new BackendApiException("Backend zwrócił nieprawidłową odpowiedź AI.");
                                    }

                                    return completed;
                                }
                                else if (string.Equals(eventName, "error", StringComparison.Ordinal))
                                {
                                    var error = JsonConvert.DeserializeObject<BackendErrorResponse>(data);
                                    // The status is that of the stream response, which was
                                    // successful, because the failure arrived inside the stream.
                                    // The fallback message is used when the payload has none.
                                    throw new BackendApiException(
                                        string.IsNullOrWhiteSpace(error?.Message)
                                            ? "Połączenie ze strumieniem odpowiedzi AI zostało przerwane."
                                            : error.Message,
                                        response.StatusCode,
                                        error?.Error);
                                }
                            }

                            // Reset after every blank line, so an event's name never carries over
                            // to the next one.
                            eventName = null;
                            data = null;
                        }
                        else if (line.StartsWith("event:", StringComparison.Ordinal))
                        {
                            // For the line event: delta, Substring(6) gives " delta" and Trim
                            // gives "delta".
                            eventName = line.Substring(6).Trim();
                        }
                        else if (line.StartsWith("data:", StringComparison.Ordinal))
                        {
                            // Only leading whitespace is removed after data:. A later data: line
                            // in the same event replaces the earlier one rather than being joined
                            // to it.
                            data = line.Substring(5).TrimStart();
                        }
                    }
                }

                // Reached only when the stream ended without a completed or error event.
                throw new BackendApiException("Połączenie ze strumieniem odpowiedzi AI zostało przerwane.");
            }
            catch (Exception) when (cancellationToken.IsCancellationRequested)
            {
                // Any exception raised while cancellation is requested, including one caused by
                // the disposal callback or a BackendApiException from a cut-off payload, is
                // reported as OperationCanceledException tied to the token.
                throw new OperationCanceledException(cancellationToken);
            }
        }

        /// <summary>
        /// Uses Newtonsoft's default settings, so anonymous-type property names become the JSON
        /// field names exactly as written, and null values are included.
        /// </summary>
        private static StringContent CreateJsonContent(object value)
        {
            return new StringContent(
                JsonConvert.SerializeObject(value),
                Encoding.UTF8,
                "application/json");
        }

        /// <summary>
        /// Reads the whole body; a body that is not JSON has no error code, so the caller's
        /// EnsureSuccessAsync reports it. Callers check this only on 403, after ruling out device
        /// 401s.
        /// </summary>
        private static async Task<bool> HasErrorCodeAsync(HttpResponseMessage response, string expectedCode)
        {
            var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            try
            {
                var error = JsonConvert.DeserializeObject<BackendErrorResponse>(json);
                // Ordinal, exact-case match. A JSON null body or a missing error field yields
                // false.
                return string.Equals(error?.Error, expectedCode, StringComparison.Ordinal);
            }
            catch (JsonException)
            {
                return false;
            }
        }

        /// <summary>
        /// Turns any non-2xx response into BackendApiException carrying the HTTP status, the
        /// server's error code when present, and its message or a generic fallback.
        /// ReadAsStringAsync buffers the content, so a body already read by HasErrorCodeAsync can
        /// be read again here.
        /// </summary>
        private static async Task EnsureSuccessAsync(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                return;
            }

            var message = "Backend nie mógł wykonać żądania.";
            string errorCode = null;
            try
            {
                // Any failure while reading or parsing the body, including a body that is not
                // JSON, leaves the generic message and a null code.
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var error = JsonConvert.DeserializeObject<BackendErrorResponse>(json);
                errorCode = error?.Error;
                if (!string.IsNullOrWhiteSpace(error?.Message))
                {
                    message = error.Message;
                }
            }
            catch
            {
                // Nie wpływaj na działanie Outlooka treścią błędu z backendu.
            }

            // The error code carried here is what callers match on, for example
            // authentication_configuration_missing in AcquirePreferredAuthorizationAsync.
            throw new BackendApiException(message, response.StatusCode, errorCode);
        }
    }
}
