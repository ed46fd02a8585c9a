/*
 * Integration tests that drive BackendApiClient against the local backend server that
 * BackendFixture starts once for the Backend collection. Most tests sign in through SignInAsync,
 * which reads the e-mail code from the server's console output. They then check licence reads,
 * error codes, checkout, AI streaming, logout and the diagnostics upload against what the server
 * returns and prints. A device session stored for one mailbox outlives its client object, so each
 * test uses its own address and the sessions do not interfere.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace AiAssistantLite.Tests
{
    /// <summary>
    /// Joins the collection whose single BackendFixture instance is injected into the constructor;
    /// xUnit does not run tests of one collection in parallel.
    /// </summary>
    [Collection("Backend")]
    public sealed class BackendApiClientTests
    {
        private const string AppVersion = "1.0.0";
        private readonly BackendFixture backend;

        public BackendApiClientTests(BackendFixture backend)
        {
            this.backend = backend;
        }

        [Fact]
        public async Task EmailCodeSignInStoresTheDeviceSessionAndReadsTheLicence()
        {
            const string email = "Jan.Kowalski@firma.example";
            BackendApiClient client = BackendApiClient.CreateFromConfiguration();
            // The flow needs the server to allow e-mail sign-in.
            Assert.True(await client.GetEmailAuthenticationEnabledAsync(CancellationToken.None));

            BackendEmailChallengeResponse challenge = await client.RequestEmailVerificationCodeAsync(email, AppVersion, CancellationToken.None);
            // A wrong code is refused with invalid_code, and the same challenge still accepts the
            // right code afterwards.
            BackendApiException refused = await Assert.ThrowsAsync<BackendApiException>(() =>
                client.VerifyEmailCodeAndSynchronizeAsync(email, challenge.ChallengeId, "abc", AppVersion, null, CancellationToken.None));
            Assert.Equal("invalid_code", refused.ErrorCode);

            // The right code comes from the server's output; a fresh account reports an inactive
            // licence, and the client switches to device authentication.
            BackendLicenseStatus license = await client.VerifyEmailCodeAndSynchronizeAsync(
                email, challenge.ChallengeId, backend.WaitForCode(challenge), AppVersion, null, CancellationToken.None);
            Assert.Equal("inactive", license.Status);
            Assert.Equal(BackendAuthenticationMethod.EmailDevice, client.GetAuthenticationMethod());

            // A new client, as at the next start, finds the stored session for the same mailbox.
            BackendApiClient nextStart = BackendApiClient.CreateFromConfiguration();
            nextStart.SetDetectedEmail(email);
            // Setting the mailbox is all the new client needs to find the stored session.
            Assert.True(nextStart.HasStoredDeviceSession());
            license = await nextStart.SynchronizeWithStoredSessionAsync(AppVersion, null, CancellationToken.None);
            // A fresh account has no plan.
            Assert.Null(license.LicensePlan);
        }

        [Fact]
        public async Task DeviceTokenThatTheServerNoLongerKnowsClearsTheStoredSession()
        {
            const string email = "anna@firma.example";
            BackendApiClient client = await SignInAsync(email);
            // Logs out with a raw HTTP request that carries the stored token, so the server
            // forgets the session while the client still holds it.
            using (HttpClient http = new HttpClient())
            using (HttpRequestMessage logout = new HttpRequestMessage(HttpMethod.Post, BackendFixture.BaseUrl + "api/auth/email/logout"))
            {
                logout.Headers.Authorization = new AuthenticationHeaderValue("Bearer", new BackendDeviceTokenStore().TryLoad(email).AccessToken);
                (await http.SendAsync(logout)).EnsureSuccessStatusCode();
            }

            // The client turns the server's refusal into device_session_expired and drops the
            // stored session.
            BackendApiException expired = await Assert.ThrowsAsync<BackendApiException>(() => client.GetLicenseStatusAsync(AppVersion, CancellationToken.None));
            Assert.Equal("device_session_expired", expired.ErrorCode);
            Assert.False(client.HasStoredDeviceSession());
        }

        [Fact]
        public async Task PromotionalCodeIsRefusedAndCheckoutStaysUnpaid()
        {
            BackendApiClient client = await SignInAsync("ewa@firma.example");

            BackendApiException refused = await Assert.ThrowsAsync<BackendApiException>(() => client.ActivatePromotionalCodeAsync("PROMO2026", CancellationToken.None));
            Assert.Equal("promotional_code_invalid", refused.ErrorCode);

            BackendCheckoutResponse checkout = await client.CreatePaddleCheckoutAsync(AppVersion, "PL", CancellationToken.None);
            // Creating a checkout marks it pending and returns a secure link, yet the licence
            // stays inactive until payment.
            Assert.Equal("pending", checkout.LicenseStatus);
            Assert.StartsWith("https://", checkout.CheckoutUrl);
            Assert.Equal("inactive", (await client.GetLicenseStatusAsync(AppVersion, CancellationToken.None)).Status);
        }

        [Theory]
        [InlineData("summarize", "<p>Spotkanie jest w piątek.</p><p>Proszę o potwierdzenie do jan@firma.example.</p>")]
        [InlineData("translate", "Tłumaczenie (ENG):")]
        [InlineData("security-check", "Linki: https://firma.example/plan\nAdresy e-mail: jan@firma.example")]
        [InlineData("reply-draft", "Szkic (Reply): Spotkanie jest w piątek.")]
        public async Task AiCallsStreamTheirDeltasAndReturnTheCompletedText(string operation, string expected)
        {
            // One input serves all four operations; each expected fragment is what the server
            // produces from it.
            const string content = "Spotkanie jest w piątek. Proszę o potwierdzenie do jan@firma.example. Plan: https://firma.example/plan jest gotowy. Koniec.";
            BackendApiClient client = await SignInAsync("piotr@firma.example");
            StringBuilder streamed = new StringBuilder();
            Action<string> onDelta = delta => streamed.Append(delta);

            // Picks the client method by operation name, the last branch being the reply draft.
            BackendAiTextResponse response = await (operation == "summarize"
                ? client.SummarizeAsync(content, "PL", "Standard", onDelta, CancellationToken.None)
                : operation == "translate"
                    ? client.TranslateAsync(content, "ENG", onDelta, CancellationToken.None)
                    : operation == "security-check"
                        ? client.SecurityCheckAsync(content, "PL", onDelta, CancellationToken.None)
                        : client.CreateReplyDraftAsync(content, "PL", "Reply", "Ton: formalny", onDelta, CancellationToken.None));

            Assert.Contains(expected, response.Text);
            // The deltas passed to onDelta, joined in order, must equal the final text exactly.
            Assert.Equal(response.Text, streamed.ToString());
            Assert.True(response.Usage.OutputTokens > 0);
        }

        [Fact]
        public async Task LogoutEndsTheDeviceSessionAndTheNextCallAsksForEmailVerification()
        {
            BackendApiClient client = await SignInAsync("marek@firma.example");

            await client.LogoutDeviceAsync(CancellationToken.None);

            Assert.False(client.HasStoredDeviceSession());
            Assert.Equal(BackendAuthenticationMethod.None, client.GetAuthenticationMethod());
            // Without a session the next call fails with email_verification_required, one of the
            // codes that makes the pane show its verify button.
            BackendApiException required = await Assert.ThrowsAsync<BackendApiException>(() => client.GetLicenseStatusAsync(AppVersion, CancellationToken.None));
            Assert.Equal("email_verification_required", required.ErrorCode);
        }

        [Fact]
        public async Task StartupDiagnosticsAreUploadedWithTheStoredDeviceSession()
        {
            await SignInAsync("zofia@firma.example");
            StartupDiagnostics.LogEvent("Backend_Upload_Test");
            // Waits up to ten seconds until the logged event can be read back, before the upload.
            SpinWait.SpinUntil(() => StartupDiagnostics.ReadRecentRecords(200).Count > 0, TimeSpan.FromSeconds(10));

            await StartupDiagnosticsBackgroundUploader.UploadAsync("1.0.0-upload", CancellationToken.None);

            // The pattern requires the version used here and a record count that starts with a
            // nonzero digit.
            backend.WaitForOutput(@"^Diagnostyka startu: wersja 1\.0\.0-upload, rekordów [1-9]");
        }

        [Fact]
        public async Task MicrosoftSignInLinksTheIdentityAndLaterCallsTakeTheSilentToken()
        {
            // The tunnel stays open for the whole test, covering the sign-in and the later calls.
            using (new SignInHostTunnel())
            {
                BackendApiClient client = BackendApiClient.CreateFromConfiguration();
                BackendLicenseStatus license = await client.AuthenticateAndSynchronizeAsync(
                    "1.0.0-microsoft",
                    new[] { new StartupDiagnostics.StartupDiagnosticRecord(DateTime.UtcNow, "Microsoft_SignIn_Test", null, null, null, null) },
                    CancellationToken.None);

                Assert.Equal("inactive", license.Status);
                Assert.Equal(BackendAuthenticationMethod.Microsoft, client.GetAuthenticationMethod());
                backend.WaitForOutput(@"^Powiązano konto Microsoft: ");
                backend.WaitForOutput(@"^Diagnostyka startu: wersja 1\.0\.0-microsoft, rekordów 1");
                // The later calls succeed with the session that the Microsoft sign-in stored,
                // without another interactive sign-in.
                Assert.Equal("inactive", (await client.SynchronizeWithStoredSessionAsync(AppVersion, null, CancellationToken.None)).Status);
                // A null delta callback is accepted, and the result still carries the full text.
                BackendAiTextResponse translated = await client.TranslateAsync("Dzień dobry.", "ENG", null, CancellationToken.None);
                Assert.Equal("Tłumaczenie (ENG):\nDzień dobry.", translated.Text);
            }
        }

        /// <summary>
        /// Signs a mailbox in through the e-mail code flow and returns the client that holds the
        /// session.
        /// </summary>
        private async Task<BackendApiClient> SignInAsync(string email)
        {
            BackendApiClient client = BackendApiClient.CreateFromConfiguration();
            BackendEmailChallengeResponse challenge = await client.RequestEmailVerificationCodeAsync(email, AppVersion, CancellationToken.None);
            await client.VerifyEmailCodeAndSynchronizeAsync(
                email,
                challenge.ChallengeId,
                backend.WaitForCode(challenge),
                AppVersion,
                new List<StartupDiagnostics.StartupDiagnosticRecord>(),
                CancellationToken.None);
            return client;
        }
    }
}
