/*
 * Drives the Outlook assistant pane: AI actions read the body of the mail selected in the active
 * explorer, stream the backend's reply into a preview box, and then hand the final text to a
 * result box or to Outlook as a new mail, a reply or a forward. The settings panel loads and saves
 * preferences, then reapplies the texts and theme. It runs account and licence calls through
 * RunSettingsCallAsync, which reports failures and refreshes the status lines. The generation
 * token source is the shared busy flag: RunAiAsync sets it, Cancel and Dispose cancel through it,
 * and its finally block clears it and restores the button captions.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using AiAssistantLite.Shared;
using AiAssistantLite.WpfPages.Presentation;
using AiAssistantLite.WpfPages.Settings;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AiAssistantLite;

/// <summary>
/// The assistant pane that WpfHostControl creates with the Outlook application and the update
/// check. AI calls work on the selected mail and stream into a read-only preview; the settings
/// panel holds the account, licence, preferences, legal texts and updates.
/// </summary>
public partial class MyWpfControl : UserControl, IDisposable
{
    /// <summary>
    /// Caption of every warning message box the pane shows.
    /// </summary>
    private const string DialogTitle = "AiAssistant Lite";

    /// <summary>
    /// The languages that PanelTextCatalog holds.
    /// </summary>
    private static readonly string[] UiLanguageCodes = { "PL", "ENG", "ES", "DE", "FR" };

    /// <summary>
    /// Null when the host passes something that is not an Outlook application; every Outlook access
    /// below then yields null or does nothing.
    /// </summary>
    private readonly Outlook.Application application;
    private readonly Action checkForUpdates;
    private readonly PanelPreferences preferences = new PanelPreferences(new RegistryPanelPreferenceStore());
    /// <summary>
    /// May be null, as the constructor's check shows; ShowAccountStatus then reports no
    /// authentication method.
    /// </summary>
    private readonly BackendApiClient backendClient = BackendApiClient.CreateFromConfiguration();
    /// <summary>
    /// Null when the assembly has no version; ShowAccountStatus then shows the unknown value, and
    /// the backend calls receive the null as it is.
    /// </summary>
    private readonly string appVersion = typeof(MyWpfControl).Assembly.GetName().Version?.ToString();
    /// <summary>
    /// The current Outlook user's address, read once; the client uses it to find the device session
    /// stored for that mailbox, and the e-mail code is requested for it.
    /// </summary>
    private readonly string detectedEmail;
    private PanelTexts texts;
    /// <summary>
    /// Mirrors of the stored preferences that only LoadPreferences refreshes; the AI calls send
    /// uiLanguage and summaryMode as they stand.
    /// </summary>
    private string uiLanguage;
    private string summaryMode;
    private string themeMode;
    /// <summary>
    /// Non-null exactly while an AI call runs; RunAiAsync refuses a second call while it is set,
    /// and cancellation goes through it.
    /// </summary>
    private CancellationTokenSource generation;
    private StreamingTextUpdater streamingUpdater;
    /// <summary>
    /// Set by RequestEmailCode_Click; ConfirmCodeButton_Click reads its challenge id.
    /// </summary>
    private BackendEmailChallengeResponse emailChallenge;
    /// <summary>
    /// Null means not yet known; ShowAccountStatus then shows the unknown licence values rather
    /// than inactive.
    /// </summary>
    private BackendLicenseStatus licenseStatus;
    /// <summary>
    /// Set once a checkout was requested, so that a later refresh that still finds no active
    /// licence can say the payment is pending.
    /// </summary>
    private bool checkoutStarted;

    public MyWpfControl(object application, Action checkForUpdates)
    {
        // InitializeComponent must run first because every step below touches named controls.
        InitializeComponent();
        this.application = application as Outlook.Application;
        this.checkForUpdates = checkForUpdates;
        UiLanguageBox.ItemsSource = UiLanguageCodes;
        SummaryModeBox.ItemsSource = new[] { "Minimum", "Standard" };
        ThemeModeBox.ItemsSource = new[] { "Light", "Dark" };
        // Loads preferences before anything reads texts, uiLanguage or the theme.
        LoadPreferences();
        detectedEmail = ReadCurrentUserAddress();
        if (backendClient == null)
        {
            // Without a valid BackendApiBaseUrl the backend is disabled.
            foreach (Button button in new[]
            {
                SummarizeButton, CheckEmailSecurityButton, TranslateButton, GenerateButton,
                SignInAndCheckLicenseButton, RefreshLicenseButton, BuySubscriptionButton, VerifyEmailButton,
                SignInWithEmailCodeButton, SignInWithMicrosoftButton, LogoutDeviceButton, ConfirmCodeButton,
                SendCodeAgainButton, ActivatePromotionalCodeButton
            })
            {
                button.IsEnabled = false;
            }
        }
        else
        {
            // Hands the mailbox address to the client, which uses it to find a device session
            // stored for that mailbox.
            backendClient.SetDetectedEmail(detectedEmail);
        }

        // Runs last, after detectedEmail is known, because it also fills the account status lines.
        ApplyTexts();
    }

    /// <summary>
    /// Cancels a running AI call and stops its streaming preview.
    /// </summary>
    public void Dispose()
    {
        // Cancelling lets a running RunAiAsync end with null; the updater is disposed here at
        // once.
        generation?.Cancel();
        streamingUpdater?.Dispose();
    }

    private void LoadPreferences()
    {
        uiLanguage = preferences.LoadUiLanguageCode();
        summaryMode = preferences.LoadSummaryMode();
        themeMode = preferences.LoadThemeMode();
        // texts is swapped here, so callers must run ApplyTexts afterwards for the controls to
        // show the new language.
        texts = PanelTextCatalog.Get(uiLanguage);
        // The colours WpfHostControl paints before the panel appears.
        bool dark = themeMode == "Dark";
        Background = new SolidColorBrush(dark ? Color.FromRgb(32, 32, 32) : Color.FromRgb(250, 250, 250));
        Foreground = dark ? Brushes.White : Brushes.Black;
    }

    private void ApplyTexts()
    {
        SummaryTabItem.Header = texts.SummaryTab;
        TranslateTabItem.Header = texts.TranslateTab;
        AiTaskTabItem.Header = texts.AiTaskTab;
        MessageTabItem.Header = texts.MessageTab;
        SummarizeButton.Content = texts.SummarizeAction;
        CheckEmailSecurityButton.Content = texts.CheckEmailSecurity;
        TranslateButton.Content = texts.TranslateAction;
        ReplyToEmailOption.Content = texts.ReplyToEmail;
        NewEmailOption.Content = texts.NewEmail;
        ForwardFollowUpOption.Content = texts.ForwardFollowUp;
        FormalToneOption.Content = texts.FormalTone;
        NeutralToneOption.Content = texts.NeutralTone;
        FriendlyToneOption.Content = texts.FriendlyTone;
        GenerateButton.Content = texts.GenerateAction;
        CreatePromptButton.Content = texts.CreatePromptAction;
        EmailSubjectLabel.Text = texts.EmailSubjectLabel;
        CreateEmailButton.Content = texts.CreateEmailAction;
        CancelGenerationButton.Content = texts.CancelGeneration;
        SettingsButton.ToolTip = texts.SettingsTooltip;

        SettingsTitle.Text = texts.SettingsTitle;
        SignInAndCheckLicenseButton.Content = texts.SignInAndCheckLicense;
        RefreshLicenseButton.Content = texts.RefreshLicense;
        BuySubscriptionButton.Content = texts.BuySubscription;
        VerifyEmailButton.Content = texts.VerifyEmail;
        SignInWithEmailCodeButton.Content = texts.SignInWithEmailCode;
        SignInWithMicrosoftButton.Content = texts.SignInWithMicrosoft;
        LogoutDeviceButton.Content = texts.LogoutDevice;
        EmailAuthenticationUnavailableText.Text = texts.EmailAuthenticationUnavailable;
        VerificationCodeHintText.Text = texts.VerificationCodeHint;
        ConfirmCodeButton.Content = texts.ConfirmCode;
        SendCodeAgainButton.Content = texts.SendCodeAgain;
        PromotionalCodeLabel.Text = texts.PromotionalCodeLabel;
        PromotionalCodeHintText.Text = texts.PromotionalCodeHint;
        ActivatePromotionalCodeButton.Content = texts.ActivatePromotionalCode;
        UiLanguageLabel.Text = texts.UiLanguageLabel;
        SaveSettingsButton.Content = texts.SaveSettings;
        CancelSettingsButton.Content = texts.CancelSettings;
        CloseSettingsButton.Content = texts.CloseSettings;
        CheckUpdatesButton.Content = texts.CheckUpdates;
        LicenseTermsButton.Content = texts.LicenseTerms;
        PrivacyPolicyButton.Content = texts.PrivacyPolicy;
        // Refreshes the status lines too, since they are built from texts.
        ShowAccountStatus();
    }

    private string ReadCurrentUserAddress()
    {
        try
        {
            // Any step may be null, as when the host passed no Outlook application; the result is
            // then null and shown as the unknown user.
            return application?.Session?.CurrentUser?.Address;
        }
        catch (Exception ex)
        {
            // A COM failure is logged and treated like a missing address.
            StartupDiagnostics.LogException("Panel_CurrentUser_Failed", ex);
            return null;
        }
    }

    /// <summary>
    /// The first mail of the active explorer's selection, or null.
    /// </summary>
    private Outlook.MailItem GetSelectedMail()
    {
        try
        {
            Outlook.Selection selection = application?.ActiveExplorer()?.Selection;
            // Outlook collections are 1-based, so index 1 is the first selected item; a selected
            // item that is not a mail gives null.
            return selection != null && selection.Count > 0 ? selection[1] as Outlook.MailItem : null;
        }
        catch (Exception ex)
        {
            StartupDiagnostics.LogException("Panel_Selection_Failed", ex);
            return null;
        }
    }

    /// <summary>
    /// Runs one AI call at a time: the button shows Generating, the deltas stream into the preview
    /// and CancelGeneration cancels the call. Returns null when it failed or was cancelled.
    /// </summary>
    private async Task<BackendAiTextResponse> RunAiAsync(
        Button button,
        RichTextBox preview,
        Func<Action<string>, CancellationToken, Task<BackendAiTextResponse>> call)
    {
        // Only one AI call at a time: a click while another runs returns null, so the caller shows
        // nothing and the running call is left alone.
        if (generation != null)
        {
            return null;
        }

        generation = new CancellationTokenSource();
        // The preview is cleared before the updater is created, so new deltas never mix with the
        // previous result.
        preview.Document.Blocks.Clear();
        streamingUpdater = new StreamingTextUpdater(preview);
        // The finally block's ApplyTexts puts the normal caption back.
        button.Content = texts.Generating;
        CancelGenerationButton.IsEnabled = true;
        try
        {
            // The updater's Append is the delta callback, so text appears in the preview while the
            // call is still running.
            BackendAiTextResponse response = await call(streamingUpdater.Append, generation.Token);
            // Stop runs only on success; on failure or cancellation the updater is only disposed.
            streamingUpdater.Stop(true);
            return response;
        }
        catch (OperationCanceledException)
        {
            // Cancellation by the user is silent: no message and no log entry.
            return null;
        }
        catch (Exception ex)
        {
            StartupDiagnostics.LogException("Panel_AiAction_Failed", ex);
            // Other failures are logged and shown as a warning, and the caller gets null.
            MessageBox.Show(ex.Message, DialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            return null;
        }
        finally
        {
            // Clearing both fields ends the busy state so that the next click can start a call;
            // this runs after success, failure and cancellation alike.
            streamingUpdater.Dispose();
            streamingUpdater = null;
            generation.Dispose();
            generation = null;
            CancelGenerationButton.IsEnabled = false;
            // Restores the Generating caption on whichever button started the call.
            ApplyTexts();
        }
    }

    private void CancelGenerationButton_Click(object sender, RoutedEventArgs e)
    {
        // Does nothing when no call runs, since generation is then null.
        generation?.Cancel();
    }

    private void SummarizeButton_Click(object sender, RoutedEventArgs e)
    {
        // Summary and security check share SummaryPreview and the same result display, so either
        // one replaces the other's output.
        RunOnSelectedMail(
            SummarizeButton,
            SummaryPreview,
            (body, onDelta, token) => backendClient.SummarizeAsync(body, uiLanguage, summaryMode, onDelta, token),
            SummaryPage.DisplaySummary);
    }

    private void CheckEmailSecurityButton_Click(object sender, RoutedEventArgs e)
    {
        RunOnSelectedMail(
            CheckEmailSecurityButton,
            SummaryPreview,
            (body, onDelta, token) => backendClient.SecurityCheckAsync(body, uiLanguage, onDelta, token),
            SummaryPage.DisplaySummary);
    }

    private void TranslateButton_Click(object sender, RoutedEventArgs e)
    {
        // The translated text is written as one plain paragraph.
        RunOnSelectedMail(
            TranslateButton,
            TranslatePreview,
            (body, onDelta, token) => backendClient.TranslateAsync(body, uiLanguage, onDelta, token),
            text => SetText(TranslatePreview, text));
    }

    /// <summary>
    /// Runs the AI call on the selected mail's body; without a selected mail nothing is sent.
    /// </summary>
    private async void RunOnSelectedMail(
        Button button,
        RichTextBox preview,
        Func<string, Action<string>, CancellationToken, Task<BackendAiTextResponse>> call,
        Action<string> showResult)
    {
        // Only the plain-text body is sent; when nothing, or an item that is not a mail, is
        // selected, the click does nothing and shows no message.
        string body = GetSelectedMail()?.Body;
        if (body == null)
        {
            return;
        }

        // The lambda captures the body, so RunAiAsync only has to pass the delta callback and the
        // token.
        BackendAiTextResponse response = await RunAiAsync(button, preview, (onDelta, token) => call(body, onDelta, token));
        // Null means refused, failed or cancelled, and the result box then keeps its old content.
        if (response != null)
        {
            showResult(response.Text);
        }
    }

    private async void GenerateButton_Click(object sender, RoutedEventArgs e)
    {
        // A new mail needs no selected mail; a reply or a forward does.
        string body = GetSelectedMail()?.Body;
        // Returns silently when a reply or forward is wanted and no mail is selected.
        if (body == null && NewEmailOption.IsChecked != true)
        {
            return;
        }

        // New wins whenever its option is checked, even with a mail selected; with neither New nor
        // Forward checked the mode is Reply.
        string draftMode = NewEmailOption.IsChecked == true ? "New" : ForwardFollowUpOption.IsChecked == true ? "Forward" : "Reply";
        // One of the three tone options must be checked, since First throws when none is.
        RadioButton tone = new[] { FormalToneOption, NeutralToneOption, FriendlyToneOption }.First(option => option.IsChecked == true);
        // The tone's caption goes before the user's instructions; for a Formal tone and an empty
        // instructions box this gives Formal plus a newline, and Trim leaves just Formal.
        string instructions = (tone.Content + Environment.NewLine + GetText(InstructionsBox)).Trim();
        // A new mail sends an empty body instead of null.
        BackendAiTextResponse response = await RunAiAsync(
            GenerateButton,
            AiTaskPreview,
            (onDelta, token) => backendClient.CreateReplyDraftAsync(body ?? string.Empty, uiLanguage, draftMode, instructions, onDelta, token));
        if (response != null)
        {
            // The draft is only placed in DraftBox; CreatePromptButton_Click is what opens it in
            // Outlook.
            SetText(DraftBox, response.Text);
        }
    }

    /// <summary>
    /// Opens the draft in Outlook as a reply to or a forward of the selected mail, or as a new mail.
    /// </summary>
    private void CreatePromptButton_Click(object sender, RoutedEventArgs e)
    {
        // The subject is passed as null so that the subject Outlook gives a reply or forward is
        // kept.
        OpenInOutlook(() =>
        {
            if (NewEmailOption.IsChecked == true)
            {
                // A new mail is created even when no mail is selected.
                return (Outlook.MailItem)application.CreateItem(Outlook.OlItemType.olMailItem);
            }

            Outlook.MailItem selected = GetSelectedMail();
            if (selected == null)
            {
                // Without a selected mail OpenInOutlook gets null and opens nothing.
                return null;
            }

            // Reached only when New is unchecked, so any choice but Reply means Forward.
            return ReplyToEmailOption.IsChecked == true ? selected.Reply() : selected.Forward();
        }, null, GetText(DraftBox));
    }

    private void CreateEmailButton_Click(object sender, RoutedEventArgs e)
    {
        // Unlike the draft, this always creates a blank mail and takes the subject from the box.
        OpenInOutlook(
            () => (Outlook.MailItem)application.CreateItem(Outlook.OlItemType.olMailItem),
            MessageSubjectBox.Text,
            GetText(MessageBodyBox));
    }

    /// <summary>
    /// The text goes above what Outlook already put in the mail, such as a quoted original.
    /// </summary>
    private void OpenInOutlook(Func<Outlook.MailItem> createMail, string subject, string text)
    {
        try
        {
            // createMail is never called without an Outlook application.
            Outlook.MailItem mail = application == null ? null : createMail();
            if (mail == null)
            {
                return;
            }

            // Null keeps the subject Outlook already set, as for a reply or forward.
            if (subject != null)
            {
                mail.Subject = subject;
            }

            // For text Hello and an existing body Quoted, the body becomes Hello, a newline, then
            // Quoted; an empty or null body is replaced by the text alone.
            mail.Body = string.IsNullOrEmpty(mail.Body) ? text : text + Environment.NewLine + mail.Body;
            // Display opens the mail for the user to edit and send; nothing is sent from here.
            mail.Display();
        }
        catch (Exception ex)
        {
            // Outlook errors are logged and shown instead of escaping the click handler.
            StartupDiagnostics.LogException("Panel_OpenMail_Failed", ex);
            MessageBox.Show(ex.Message, DialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private static string GetText(RichTextBox box)
    {
        // The range's text ends with the last paragraph's line break, which TrimEnd removes along
        // with any trailing spaces.
        return new TextRange(box.Document.ContentStart, box.Document.ContentEnd).Text.TrimEnd();
    }

    private static void SetText(RichTextBox box, string text)
    {
        // Replaces all content with one paragraph that holds the text as a single run.
        box.Document.Blocks.Clear();
        box.Document.Blocks.Add(new Paragraph(new Run(text)));
    }

    private void SettingsButton_Click(object sender, RoutedEventArgs e)
    {
        // The button toggles the panel: a second click hides it without saving.
        if (SettingsPanel.Visibility == Visibility.Visible)
        {
            SettingsPanel.Visibility = Visibility.Collapsed;
            return;
        }

        // Opening resets the choices to the stored values and drops any unsaved selection from an
        // earlier visit.
        ShowStoredPreferences();
        SettingsMessage.Text = string.Empty;
        SettingsPanel.Visibility = Visibility.Visible;
    }

    private void ShowStoredPreferences()
    {
        // Matches case-insensitively, so a stored pl still selects PL; a code that is not in the
        // list leaves nothing selected.
        UiLanguageBox.SelectedItem = UiLanguageCodes.FirstOrDefault(code => string.Equals(code, uiLanguage, StringComparison.OrdinalIgnoreCase));
        // These must match the item strings exactly, or the box shows no selection.
        SummaryModeBox.SelectedItem = summaryMode;
        ThemeModeBox.SelectedItem = themeMode;
    }

    private void ShowAccountStatus()
    {
        // The assembly version is shown as it stands, or the unknown value when the assembly has
        // none.
        VersionText.Text = texts.VersionPrefix + " " + (appVersion ?? texts.UnknownValue);
        UserText.Text = texts.UserPrefix + " " + (detectedEmail ?? texts.UnknownUser);
        // With no backend client the method shows as none.
        BackendAuthenticationMethod method = backendClient?.GetAuthenticationMethod() ?? BackendAuthenticationMethod.None;
        AuthenticationMethodText.Text = texts.AuthenticationMethodPrefix + " " + (method == BackendAuthenticationMethod.Microsoft
            ? texts.AuthenticationMethodMicrosoft
            : method == BackendAuthenticationMethod.EmailDevice ? texts.AuthenticationMethodEmailDevice : texts.AuthenticationMethodNone);
        // A null licenseStatus shows the licence-unknown value on all three lines, while a known
        // status with a missing field shows the general unknown value.
        LicenseTypeText.Text = texts.LicenseTypePrefix + " " + (licenseStatus == null
            ? texts.LicenseUnknownValue
            : licenseStatus.LicensePlan ?? texts.UnknownValue);
        LicenseStatusText.Text = texts.LicenseStatusPrefix + " " + (licenseStatus == null
            ? texts.LicenseUnknownValue
            : IsLicenseActive() ? texts.LicenseActiveValue : texts.LicenseInactiveValue);
        // The date is converted to local time and shown in the short date pattern of the current
        // culture.
        LicenseValidUntilText.Text = texts.LicenseValidUntilPrefix + " " + (licenseStatus == null
            ? texts.LicenseUnknownValue
            : licenseStatus.ValidUntil?.ToLocalTime().ToString("d") ?? texts.UnknownValue);
    }

    private bool IsLicenseActive()
    {
        // Case-insensitive, so Active and ACTIVE both count; a null licence or a null status
        // counts as not active.
        return string.Equals(licenseStatus?.Status, "active", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Awaits a backend call on the UI thread's context and shows its failure; the e-mail
    /// verification and expired device session codes offer the e-mail sign-in.
    /// </summary>
    private async Task RunSettingsCallAsync(Func<Task> call)
    {
        // Cleared before the call so that a message the call itself sets, such as the pending
        // licence note, is the one that remains.
        SettingsMessage.Text = string.Empty;
        try
        {
            await call();
        }
        catch (BackendApiException ex)
        {
            SettingsMessage.Text = ex.Message;
            // These two codes mean the device session is missing or expired, so the verify button
            // is shown to start the e-mail sign-in again.
            if (ex.ErrorCode == "email_verification_required" || ex.ErrorCode == "device_session_expired")
            {
                VerifyEmailButton.Visibility = Visibility.Visible;
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            StartupDiagnostics.LogException("Panel_SettingsAction_Failed", ex);
            SettingsMessage.Text = ex.Message;
        }

        // Runs after success and failure alike, so the status lines always reflect the current
        // licenseStatus.
        ShowAccountStatus();
    }

    private async void SignInAndCheckLicenseButton_Click(object sender, RoutedEventArgs e)
    {
        // Reuses the stored session and sends the 200 most recent diagnostic records with it.
        await RunSettingsCallAsync(async () => licenseStatus = await backendClient.SynchronizeWithStoredSessionAsync(
            appVersion, StartupDiagnostics.ReadRecentRecords(200), CancellationToken.None));
    }

    private async void RefreshLicenseButton_Click(object sender, RoutedEventArgs e)
    {
        await RunSettingsCallAsync(async () =>
        {
            licenseStatus = await backendClient.GetLicenseStatusAsync(appVersion, CancellationToken.None);
            // The pending note appears only after a checkout was started in this pane and the
            // refreshed licence is still not active.
            if (checkoutStarted && !IsLicenseActive())
            {
                SettingsMessage.Text = texts.LicenseStillPending;
            }
        });
    }

    private async void BuySubscriptionButton_Click(object sender, RoutedEventArgs e)
    {
        await RunSettingsCallAsync(async () =>
        {
            BackendCheckoutResponse checkout = await backendClient.CreatePaddleCheckoutAsync(appVersion, uiLanguage, CancellationToken.None);
            // Set before the link check, so even a checkout without a link makes later refreshes
            // show the pending note.
            checkoutStarted = true;
            // Without a link the server's message is shown instead.
            if (string.IsNullOrWhiteSpace(checkout.CheckoutUrl))
            {
                SettingsMessage.Text = checkout.Message;
                return;
            }

            // Shell execution opens the link in the default browser; payment completes outside the
            // pane, and RefreshLicense picks up the result.
            Process.Start(new ProcessStartInfo(checkout.CheckoutUrl) { UseShellExecute = true });
        });
    }

    private async void RequestEmailCode_Click(object sender, RoutedEventArgs e)
    {
        await RunSettingsCallAsync(async () =>
        {
            // The server is asked first whether e-mail sign-in is available; if it is not, the
            // unavailable note is shown and no code is requested.
            bool enabled = await backendClient.GetEmailAuthenticationEnabledAsync(CancellationToken.None);
            EmailAuthenticationUnavailableText.Visibility = enabled ? Visibility.Collapsed : Visibility.Visible;
            if (!enabled)
            {
                return;
            }

            // The challenge is kept for ConfirmCodeButton_Click, and the code box is emptied for
            // the new code.
            emailChallenge = await backendClient.RequestEmailVerificationCodeAsync(detectedEmail, appVersion, CancellationToken.None);
            VerificationCodeBox.Text = string.Empty;
            EmailCodePanel.Visibility = Visibility.Visible;
        });
    }

    private async void ConfirmCodeButton_Click(object sender, RoutedEventArgs e)
    {
        await RunSettingsCallAsync(async () =>
        {
            // The code is trimmed, so spaces pasted around it do not count.
            licenseStatus = await backendClient.VerifyEmailCodeAndSynchronizeAsync(
                detectedEmail,
                emailChallenge.ChallengeId,
                VerificationCodeBox.Text.Trim(),
                appVersion,
                StartupDiagnostics.ReadRecentRecords(200),
                CancellationToken.None);
            // Reached only when verification succeeded, since a failure throws past these lines.
            EmailCodePanel.Visibility = Visibility.Collapsed;
            VerifyEmailButton.Visibility = Visibility.Collapsed;
        });
    }

    private async void SignInWithMicrosoftButton_Click(object sender, RoutedEventArgs e)
    {
        await RunSettingsCallAsync(async () => licenseStatus = await backendClient.AuthenticateAndSynchronizeAsync(
            appVersion, StartupDiagnostics.ReadRecentRecords(200), CancellationToken.None));
    }

    private async void LogoutDeviceButton_Click(object sender, RoutedEventArgs e)
    {
        await RunSettingsCallAsync(async () =>
        {
            await backendClient.LogoutDeviceAsync(CancellationToken.None);
            // Forgets the licence so the status lines show unknown rather than the last known
            // plan.
            licenseStatus = null;
        });
    }

    private async void ActivatePromotionalCodeButton_Click(object sender, RoutedEventArgs e)
    {
        // Blocked only when the licence is known and says not eligible; with an unknown licence
        // the code is still sent.
        if (licenseStatus != null && !licenseStatus.PromoCodeEligible)
        {
            SettingsMessage.Text = texts.PromotionalCodeNotEligible;
            return;
        }

        await RunSettingsCallAsync(async () =>
        {
            // This inner catch keeps a backend refusal from reaching RunSettingsCallAsync, so the
            // pane shows the invalid-code text instead of the server message and does not reveal
            // the verify button.
            try
            {
                licenseStatus = await backendClient.ActivatePromotionalCodeAsync(PromotionalCodeBox.Text.Trim(), CancellationToken.None);
                SettingsMessage.Text = texts.PromotionalCodeActivated;
            }
            catch (BackendApiException)
            {
                SettingsMessage.Text = texts.PromotionalCodeInvalid;
            }
        });
    }

    private void SaveSettingsButton_Click(object sender, RoutedEventArgs e)
    {
        // A box with nothing selected keeps the current value.
        preferences.SaveUiLanguageCode(UiLanguageBox.SelectedItem as string ?? uiLanguage);
        preferences.SaveSummaryMode(SummaryModeBox.SelectedItem as string ?? summaryMode);
        preferences.SaveThemeMode(ThemeModeBox.SelectedItem as string ?? themeMode);
        // Reloading picks up the saved values and applies the theme, and ApplyTexts then switches
        // the captions to the chosen language.
        LoadPreferences();
        ApplyTexts();
    }

    private void CancelSettingsButton_Click(object sender, RoutedEventArgs e)
    {
        // Discards unsaved selections by showing the stored values again; the panel stays open.
        ShowStoredPreferences();
    }

    private void CloseSettingsButton_Click(object sender, RoutedEventArgs e)
    {
        SettingsPanel.Visibility = Visibility.Collapsed;
    }

    private void CheckUpdatesButton_Click(object sender, RoutedEventArgs e)
    {
        // The host may pass no update check, and the panel then says so.
        if (checkForUpdates == null)
        {
            SettingsMessage.Text = texts.UpdateCheckUnavailable;
            return;
        }

        checkForUpdates();
    }

    /// <summary>
    /// LegalDocuments takes English as EN, where the catalog says ENG.
    /// </summary>
    private void LicenseTermsButton_Click(object sender, RoutedEventArgs e)
    {
        // Every other code is passed on unchanged.
        string languageCode = string.Equals(uiLanguage, "ENG", StringComparison.OrdinalIgnoreCase) ? "EN" : uiLanguage;
        ShowDocument(
            LegalDocuments.GetLicenseTitle(languageCode),
            LegalDocuments.GetLicenseTermsTextForLanguage(appVersion, languageCode));
    }

    private void PrivacyPolicyButton_Click(object sender, RoutedEventArgs e)
    {
        ShowDocument(LegalDocuments.PrivacyPolicyTitle, LegalDocuments.GetPrivacyPolicyText());
    }

    private static void ShowDocument(string title, string text)
    {
        // ShowDialog blocks until the user closes the window; the text is read-only but can still
        // be selected and copied.
        new Window
        {
            Title = title,
            Width = 640,
            Height = 560,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Content = new TextBox
            {
                Text = text,
                IsReadOnly = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            }
        }.ShowDialog();
    }
}
