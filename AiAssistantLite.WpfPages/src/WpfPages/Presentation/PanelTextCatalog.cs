/*
 * Holds the panel's user interface texts in five languages, keyed PL, ENG, ES, DE and FR, and
 * hands out the set for a given language code. PanelTexts is a plain bag of strings, one per
 * caption, label, prefix or message. The catalog fills one instance per language in a static
 * dictionary that compares keys case-insensitively. Get falls back to the Polish set for an
 * unknown or null code. IsSupported reports whether a code has its own set, and PanelPreferences
 * uses it to reject stored codes that cannot be shown.
 */
using System;
using System.Collections.Generic;

namespace AiAssistantLite.WpfPages.Presentation;

/// <summary>
/// Every property is a settable string with no default, so a language entry that skips one leaves
/// it null. The instances returned by the catalog are shared, so changing a property affects every
/// later caller that gets the same language.
/// </summary>
internal sealed class PanelTexts
{
    /// <summary>
    /// Caption of the summary tab, for example "Summary" in ENG and "Zusammenfassung" in DE.
    /// </summary>
    public string SummaryTab { get; set; }
    /// <summary>
    /// In every entry this holds the same text as TranslateAction, for example "Traducir" in ES.
    /// </summary>
    public string TranslateTab { get; set; }
    /// <summary>
    /// Caption of the AI task tab, for example "KI-Aufgabe" in DE and "Tâche IA" in FR.
    /// </summary>
    public string AiTaskTab { get; set; }
    /// <summary>
    /// Caption of the message tab; ENG and FR both use "Message".
    /// </summary>
    public string MessageTab { get; set; }
    /// <summary>
    /// Label for the email subject, for example "Asunto" in ES and "Objet" in FR; unlike the prefix
    /// properties, it carries no colon.
    /// </summary>
    public string EmailSubjectLabel { get; set; }
    /// <summary>
    /// Short caption for replying, for example "Reply" in ENG and "Répondre" in FR.
    /// </summary>
    public string ReplyToEmail { get; set; }
    /// <summary>
    /// Equals CreateEmailAction in every entry except PL, where the two texts are "Nowy" and
    /// "Nowa".
    /// </summary>
    public string NewEmail { get; set; }
    /// <summary>
    /// Caption for forwarding, for example "Forward" in ENG and "Weiterleiten" in DE.
    /// </summary>
    public string ForwardFollowUp { get; set; }
    /// <summary>
    /// First of the three tone options, with NeutralTone and FriendlyTone; it reads "Formal" in
    /// both ENG and ES.
    /// </summary>
    public string FormalTone { get; set; }
    /// <summary>
    /// Second tone option; ENG, ES and DE all use "Neutral", while FR uses "Neutre".
    /// </summary>
    public string NeutralTone { get; set; }
    /// <summary>
    /// Third tone option, for example "Friendly" in ENG and "Amistoso" in ES.
    /// </summary>
    public string FriendlyTone { get; set; }
    /// <summary>
    /// Button text for creating a prompt, for example "Create" in ENG and "Erstellen" in DE.
    /// </summary>
    public string CreatePromptAction { get; set; }
    /// <summary>
    /// Button text that reads "Generate" in ENG and "Generuj" in PL.
    /// </summary>
    public string GenerateAction { get; set; }
    /// <summary>
    /// Button text for a new email; see NewEmail for the entries where the two texts match.
    /// </summary>
    public string CreateEmailAction { get; set; }
    /// <summary>
    /// The verb form beside SummaryTab's noun, for example "Summarize" against "Summary" in ENG.
    /// </summary>
    public string SummarizeAction { get; set; }
    /// <summary>
    /// Translate button text, identical to TranslateTab in every entry.
    /// </summary>
    public string TranslateAction { get; set; }
    /// <summary>
    /// Progress text that ends with an ellipsis in every entry, for example "Generating..." in ENG.
    /// </summary>
    public string Generating { get; set; }
    /// <summary>
    /// In every entry this equals CancelSettings, for example "Abbrechen" in DE.
    /// </summary>
    public string CancelGeneration { get; set; }

    /// <summary>
    /// Title of the settings view; every entry gives SettingsTooltip the same text.
    /// </summary>
    public string SettingsTitle { get; set; }
    /// <summary>
    /// Label ending in a colon, for example "AiAssistant Lite version:". FR puts a space before the
    /// colon here, as it does in all of its prefixes.
    /// </summary>
    public string VersionPrefix { get; set; }
    /// <summary>
    /// Colon-ended label for the user, for example "Benutzer:" in DE.
    /// </summary>
    public string UserPrefix { get; set; }
    /// <summary>
    /// Lowercase placeholder, for example "unknown" in ENG; it is worded differently from
    /// UnknownUser, as in PL "nieznana" against "nieustalony".
    /// </summary>
    public string UnknownValue { get; set; }
    /// <summary>
    /// Placeholder for an unidentified user, for example "not identified" in ENG and "nicht
    /// erkannt" in DE.
    /// </summary>
    public string UnknownUser { get; set; }
    /// <summary>
    /// Colon-ended label for the license type, for example "Lizenztyp:" in DE.
    /// </summary>
    public string LicenseTypePrefix { get; set; }
    /// <summary>
    /// Colon-ended label for the license status, for example "Estado de la licencia:" in ES.
    /// </summary>
    public string LicenseStatusPrefix { get; set; }
    /// <summary>
    /// Capitalized status text, for example "Active" in ENG and "Aktywna" in PL; FR also uses
    /// "Active".
    /// </summary>
    public string LicenseActiveValue { get; set; }
    /// <summary>
    /// Counterpart of LicenseActiveValue, for example "Inactive" in ENG and "Inaktiv" in DE.
    /// </summary>
    public string LicenseInactiveValue { get; set; }
    /// <summary>
    /// Colon-ended label for an expiry value, for example "Valid until:" in ENG.
    /// </summary>
    public string LicenseValidUntilPrefix { get; set; }
    /// <summary>
    /// Lowercase text for missing license data, for example "not available" in ENG and "brak
    /// danych" in PL.
    /// </summary>
    public string LicenseUnknownValue { get; set; }
    /// <summary>
    /// Despite the Label suffix, this ends in a colon like the prefixes, for example "Application
    /// language:".
    /// </summary>
    public string UiLanguageLabel { get; set; }
    /// <summary>
    /// Cancel button text for settings, the same text as CancelGeneration in each entry.
    /// </summary>
    public string CancelSettings { get; set; }
    /// <summary>
    /// Reads "Save" in ENG, "Speichern" in DE and "Enregistrer" in FR.
    /// </summary>
    public string SaveSettings { get; set; }
    /// <summary>
    /// Same text as SettingsTitle in every entry.
    /// </summary>
    public string SettingsTooltip { get; set; }
    /// <summary>
    /// Button text such as "Check for updates"; UpdateCheckUnavailable is the message about the
    /// same feature.
    /// </summary>
    public string CheckUpdates { get; set; }
    /// <summary>
    /// Button text such as "Check security"; no entry mentions email in this text.
    /// </summary>
    public string CheckEmailSecurity { get; set; }
    /// <summary>
    /// Despite the name, every entry offers starting a 14-day trial, for example "Start 14-day
    /// trial" in ENG.
    /// </summary>
    public string BuySubscription { get; set; }
    /// <summary>
    /// Reads "Refresh license" in ENG and "Lizenz aktualisieren" in DE.
    /// </summary>
    public string RefreshLicense { get; set; }
    /// <summary>
    /// Full sentence saying the payment is not confirmed yet and asking the user to try again
    /// shortly.
    /// </summary>
    public string LicenseStillPending { get; set; }
    /// <summary>
    /// Despite the name, the texts only say to check the license, for example "Check license" in
    /// ENG and "Lizenz prüfen" in DE.
    /// </summary>
    public string SignInAndCheckLicense { get; set; }
    /// <summary>
    /// Button text such as "Verify email address".
    /// </summary>
    public string VerifyEmail { get; set; }
    /// <summary>
    /// One of the two sign-in choices, with SignInWithMicrosoft; EmailAuthenticationUnavailable is
    /// the message saying this choice is turned off.
    /// </summary>
    public string SignInWithEmailCode { get; set; }
    /// <summary>
    /// Reads "Sign in with Microsoft" in ENG, and every entry keeps the word Microsoft.
    /// </summary>
    public string SignInWithMicrosoft { get; set; }
    /// <summary>
    /// Colon-ended label for the sign-in method, for example "Sign-in method:"; the three
    /// properties after it name the possible methods.
    /// </summary>
    public string AuthenticationMethodPrefix { get; set; }
    /// <summary>
    /// Reads "Microsoft" in every entry.
    /// </summary>
    public string AuthenticationMethodMicrosoft { get; set; }
    /// <summary>
    /// Describes email-code sign-in as a device session, for example "email code (device session)".
    /// </summary>
    public string AuthenticationMethodEmailDevice { get; set; }
    /// <summary>
    /// Text for when no session is active, for example "no active session".
    /// </summary>
    public string AuthenticationMethodNone { get; set; }
    /// <summary>
    /// Two-sentence message saying email-code sign-in is disabled and pointing to Microsoft sign-in
    /// instead.
    /// </summary>
    public string EmailAuthenticationUnavailable { get; set; }
    /// <summary>
    /// Every entry states the code length as 6, for example "Enter the 6-digit code from the
    /// email." in ENG.
    /// </summary>
    public string VerificationCodeHint { get; set; }
    /// <summary>
    /// Reads "Send code again" in ENG and "Renvoyer le code" in FR.
    /// </summary>
    public string SendCodeAgain { get; set; }
    /// <summary>
    /// Reads "Confirm code" in ENG and "Code bestätigen" in DE.
    /// </summary>
    public string ConfirmCode { get; set; }
    /// <summary>
    /// Sign-out text scoped to this device, for example "Sign out this device" in ENG.
    /// </summary>
    public string LogoutDevice { get; set; }
    /// <summary>
    /// Short label that reads "Code" in ENG, DE and FR, "Kod" in PL and "Código" in ES.
    /// </summary>
    public string PromotionalCodeLabel { get; set; }
    /// <summary>
    /// Hint asking for a promotional licence code, for example "Saisissez un code de licence
    /// promotionnelle." in FR.
    /// </summary>
    public string PromotionalCodeHint { get; set; }
    /// <summary>
    /// Reads "Activate code" in ENG and "Code aktivieren" in DE.
    /// </summary>
    public string ActivatePromotionalCode { get; set; }
    /// <summary>
    /// Success message after a promotional code is activated; the next two properties are the
    /// failure messages.
    /// </summary>
    public string PromotionalCodeActivated { get; set; }
    /// <summary>
    /// Failure message for a promotional code that is not valid.
    /// </summary>
    public string PromotionalCodeInvalid { get; set; }
    /// <summary>
    /// Failure message for an account that does not qualify for a promotional licence.
    /// </summary>
    public string PromotionalCodeNotEligible { get; set; }
    /// <summary>
    /// Reads "License" in ENG and "Licence" in FR.
    /// </summary>
    public string LicenseTerms { get; set; }
    /// <summary>
    /// Reads "Privacy policy" in ENG; ES, DE and FR use a single word, for example "Datenschutz".
    /// </summary>
    public string PrivacyPolicy { get; set; }
    /// <summary>
    /// Message saying update checking is not available in this view; it relates to CheckUpdates.
    /// </summary>
    public string UpdateCheckUnavailable { get; set; }
    /// <summary>
    /// Reads "Close" in ENG and "Schließen" in DE, and differs from CancelSettings in every entry.
    /// </summary>
    public string CloseSettings { get; set; }
}

/// <summary>
/// Read-only lookup over the language table. It creates no new PanelTexts after type
/// initialization, so each code always maps to the same instance.
/// </summary>
internal static class PanelTextCatalog
{
    /// <summary>
    /// A null code becomes an empty string, which has no entry. Any code without an entry, such as
    /// "EN" or "", returns the PL set. Keys compare without case, so "eng" returns the ENG set.
    /// </summary>
    internal static PanelTexts Get(string languageCode) =>
        PanelTranslations.TryGetValue(languageCode ?? string.Empty, out PanelTexts texts)
            ? texts
            : PanelTranslations["PL"];

    /// <summary>
    /// Uses the same null-to-empty, case-insensitive lookup as Get but without the fallback, so
    /// "fr" is true while null and "EN" are false.
    /// </summary>
    internal static bool IsSupported(string languageCode) =>
        PanelTranslations.ContainsKey(languageCode ?? string.Empty);

    /// <summary>
    /// Built once when the class is first used; OrdinalIgnoreCase makes "de" and "DE" the same key.
    /// The PL entry must stay present, because Get indexes it directly and would throw
    /// KeyNotFoundException without it.
    /// </summary>
    private static readonly Dictionary<string, PanelTexts> PanelTranslations =
        new Dictionary<string, PanelTexts>(StringComparer.OrdinalIgnoreCase)
        {
            ["PL"] = new PanelTexts
            {
                SummaryTab = "Streszczenie",
                TranslateTab = "Tłumacz",
                AiTaskTab = "Zadanie AI",
                MessageTab = "Wiadomość",
                EmailSubjectLabel = "Temat",
                ReplyToEmail = "Odpowiedz",
                NewEmail = "Nowy",
                ForwardFollowUp = "Przekaż",
                FormalTone = "Formalny",
                NeutralTone = "Neutralny",
                FriendlyTone = "Przyjazny",
                CreatePromptAction = "Utwórz",
                GenerateAction = "Generuj",
                CreateEmailAction = "Nowa",
                SummarizeAction = "Streść",
                TranslateAction = "Tłumacz",
                Generating = "Generuję...",
                CancelGeneration = "Anuluj",

                SettingsTitle = "Ustawienia",
                VersionPrefix = "Wersja AiAssistant Lite:",
                UserPrefix = "Użytkownik:",
                UnknownValue = "nieznana",
                UnknownUser = "nieustalony",
                LicenseTypePrefix = "Typ licencji:",
                LicenseStatusPrefix = "Status licencji:",
                LicenseActiveValue = "Aktywna",
                LicenseInactiveValue = "Nieaktywna",
                LicenseValidUntilPrefix = "Ważna do:",
                LicenseUnknownValue = "brak danych",
                UiLanguageLabel = "Język aplikacji:",
                CancelSettings = "Anuluj",
                SaveSettings = "Zapisz",
                SettingsTooltip = "Ustawienia",
                CheckUpdates = "Sprawdź aktualizację",
                CheckEmailSecurity = "Sprawdź bezpieczeństwo",
                BuySubscription = "Rozpocznij 14-dniowy trial",
                RefreshLicense = "Odśwież licencję",
                LicenseStillPending = "Płatność nie została jeszcze potwierdzona. Spróbuj ponownie za chwilę.",
                SignInAndCheckLicense = "Sprawdź licencję",
                VerifyEmail = "Potwierdź adres e-mail",
                SignInWithEmailCode = "Zaloguj kodem e-mail",
                SignInWithMicrosoft = "Zaloguj przez Microsoft",
                AuthenticationMethodPrefix = "Metoda logowania:",
                AuthenticationMethodMicrosoft = "Microsoft",
                AuthenticationMethodEmailDevice = "kod e-mail (sesja urządzenia)",
                AuthenticationMethodNone = "brak aktywnej sesji",
                EmailAuthenticationUnavailable = "Logowanie kodem e-mail jest obecnie wyłączone. Użyj logowania Microsoft.",
                VerificationCodeHint = "Wpisz 6-cyfrowy kod z wiadomości e-mail.",
                SendCodeAgain = "Wyślij kod ponownie",
                ConfirmCode = "Potwierdź kod",
                LogoutDevice = "Wyloguj urządzenie",
                PromotionalCodeLabel = "Kod",
                PromotionalCodeHint = "Wpisz kod licencji promocyjnej.",
                ActivatePromotionalCode = "Aktywuj kod",
                PromotionalCodeActivated = "Licencja promocyjna została aktywowana.",
                PromotionalCodeInvalid = "Kod promocyjny jest nieprawidłowy.",
                PromotionalCodeNotEligible = "To konto nie kwalifikuje się do licencji promocyjnej.",
                LicenseTerms = "Licencja",
                PrivacyPolicy = "Polityka prywatności",
                UpdateCheckUnavailable = "Sprawdzanie aktualizacji nie jest dostępne w tym widoku.",
                CloseSettings = "Zamknij"
            },

            ["ENG"] = new PanelTexts
            {
                SummaryTab = "Summary",
                TranslateTab = "Translate",
                AiTaskTab = "AI task",
                MessageTab = "Message",
                EmailSubjectLabel = "Subject",
                ReplyToEmail = "Reply",
                NewEmail = "New",
                ForwardFollowUp = "Forward",
                FormalTone = "Formal",
                NeutralTone = "Neutral",
                FriendlyTone = "Friendly",
                CreatePromptAction = "Create",
                GenerateAction = "Generate",
                CreateEmailAction = "New",
                SummarizeAction = "Summarize",
                TranslateAction = "Translate",
                Generating = "Generating...",
                CancelGeneration = "Cancel",

                SettingsTitle = "Settings",
                VersionPrefix = "AiAssistant Lite version:",
                UserPrefix = "User:",
                UnknownValue = "unknown",
                UnknownUser = "not identified",
                LicenseTypePrefix = "License type:",
                LicenseStatusPrefix = "License status:",
                LicenseActiveValue = "Active",
                LicenseInactiveValue = "Inactive",
                LicenseValidUntilPrefix = "Valid until:",
                LicenseUnknownValue = "not available",
                UiLanguageLabel = "Application language:",
                CancelSettings = "Cancel",
                SaveSettings = "Save",
                SettingsTooltip = "Settings",
                CheckUpdates = "Check for updates",
                CheckEmailSecurity = "Check security",
                BuySubscription = "Start 14-day trial",
                RefreshLicense = "Refresh license",
                LicenseStillPending = "The payment has not been confirmed yet. Try again shortly.",
                SignInAndCheckLicense = "Check license",
                VerifyEmail = "Verify email address",
                SignInWithEmailCode = "Sign in with email code",
                SignInWithMicrosoft = "Sign in with Microsoft",
                AuthenticationMethodPrefix = "Sign-in method:",
                AuthenticationMethodMicrosoft = "Microsoft",
                AuthenticationMethodEmailDevice = "email code (device session)",
                AuthenticationMethodNone = "no active session",
                EmailAuthenticationUnavailable = "Email code sign-in is currently disabled. Use Microsoft sign-in.",
                VerificationCodeHint = "Enter the 6-digit code from the email.",
                SendCodeAgain = "Send code again",
                ConfirmCode = "Confirm code",
                LogoutDevice = "Sign out this device",
                PromotionalCodeLabel = "Code",
                PromotionalCodeHint = "Enter a promotional licence code.",
                ActivatePromotionalCode = "Activate code",
                PromotionalCodeActivated = "The promotional licence has been activated.",
                PromotionalCodeInvalid = "The promotional code is invalid.",
                PromotionalCodeNotEligible = "This account is not eligible for a promotional licence.",
                LicenseTerms = "License",
                PrivacyPolicy = "Privacy policy",
                UpdateCheckUnavailable = "Update checking is not available in this view.",
                CloseSettings = "Close"
            },

            ["ES"] = new PanelTexts
            {
                SummaryTab = "Resumen",
                TranslateTab = "Traducir",
                AiTaskTab = "Tarea IA",
                MessageTab = "Mensaje",
                EmailSubjectLabel = "Asunto",
                ReplyToEmail = "Responder",
                NewEmail = "Nuevo",
                ForwardFollowUp = "Reenviar",
                FormalTone = "Formal",
                NeutralTone = "Neutral",
                FriendlyTone = "Amistoso",
                CreatePromptAction = "Crear",
                GenerateAction = "Generar",
                CreateEmailAction = "Nuevo",
                SummarizeAction = "Resumir",
                TranslateAction = "Traducir",
                Generating = "Generando...",
                CancelGeneration = "Cancelar",

                SettingsTitle = "Configuración",
                VersionPrefix = "Versión de AiAssistant Lite:",
                UserPrefix = "Usuario:",
                UnknownValue = "desconocida",
                UnknownUser = "no identificado",
                LicenseTypePrefix = "Tipo de licencia:",
                LicenseStatusPrefix = "Estado de la licencia:",
                LicenseActiveValue = "Activa",
                LicenseInactiveValue = "Inactiva",
                LicenseValidUntilPrefix = "Válida hasta:",
                LicenseUnknownValue = "no disponible",
                UiLanguageLabel = "Idioma de la aplicación:",
                CancelSettings = "Cancelar",
                SaveSettings = "Guardar",
                SettingsTooltip = "Configuración",
                CheckUpdates = "Buscar actualizaciones",
                CheckEmailSecurity = "Revisar seguridad",
                BuySubscription = "Iniciar prueba de 14 días",
                RefreshLicense = "Actualizar licencia",
                LicenseStillPending = "El pago todavía no se ha confirmado. Inténtalo de nuevo en breve.",
                SignInAndCheckLicense = "Comprobar licencia",
                VerifyEmail = "Verificar correo electrónico",
                SignInWithEmailCode = "Iniciar sesión con código por correo",
                SignInWithMicrosoft = "Iniciar sesión con Microsoft",
                AuthenticationMethodPrefix = "Método de inicio de sesión:",
                AuthenticationMethodMicrosoft = "Microsoft",
                AuthenticationMethodEmailDevice = "código por correo (sesión del dispositivo)",
                AuthenticationMethodNone = "sin sesión activa",
                EmailAuthenticationUnavailable = "El inicio de sesión con código por correo está desactivado. Usa el inicio de sesión de Microsoft.",
                VerificationCodeHint = "Introduce el código de 6 dígitos del correo.",
                SendCodeAgain = "Enviar código de nuevo",
                ConfirmCode = "Confirmar código",
                LogoutDevice = "Cerrar sesión en este dispositivo",
                PromotionalCodeLabel = "Código",
                PromotionalCodeHint = "Introduce un código de licencia promocional.",
                ActivatePromotionalCode = "Activar código",
                PromotionalCodeActivated = "La licencia promocional se ha activado.",
                PromotionalCodeInvalid = "El código promocional no es válido.",
                PromotionalCodeNotEligible = "Esta cuenta no cumple los requisitos para una licencia promocional.",
                LicenseTerms = "Licencia",
                PrivacyPolicy = "Privacidad",
                UpdateCheckUnavailable = "La búsqueda de actualizaciones no está disponible en esta vista.",
                CloseSettings = "Cerrar"
            },

            ["DE"] = new PanelTexts
            {
                SummaryTab = "Zusammenfassung",
                TranslateTab = "Übersetzen",
                AiTaskTab = "KI-Aufgabe",
                MessageTab = "Nachricht",
                EmailSubjectLabel = "Betreff",
                ReplyToEmail = "Antworten",
                NewEmail = "Neu",
                ForwardFollowUp = "Weiterleiten",
                FormalTone = "Formell",
                NeutralTone = "Neutral",
                FriendlyTone = "Freundlich",
                CreatePromptAction = "Erstellen",
                GenerateAction = "Generieren",
                CreateEmailAction = "Neu",
                SummarizeAction = "Zusammenfassen",
                TranslateAction = "Übersetzen",
                Generating = "Wird erstellt...",
                CancelGeneration = "Abbrechen",

                SettingsTitle = "Einstellungen",
                VersionPrefix = "AiAssistant Lite-Version:",
                UserPrefix = "Benutzer:",
                UnknownValue = "unbekannt",
                UnknownUser = "nicht erkannt",
                LicenseTypePrefix = "Lizenztyp:",
                LicenseStatusPrefix = "Lizenzstatus:",
                LicenseActiveValue = "Aktiv",
                LicenseInactiveValue = "Inaktiv",
                LicenseValidUntilPrefix = "Gültig bis:",
                LicenseUnknownValue = "nicht verfügbar",
                UiLanguageLabel = "Sprache der Anwendung:",
                CancelSettings = "Abbrechen",
                SaveSettings = "Speichern",
                SettingsTooltip = "Einstellungen",
                CheckUpdates = "Nach Updates suchen",
                CheckEmailSecurity = "Sicherheit prüfen",
                BuySubscription = "14-tägige Testphase starten",
                RefreshLicense = "Lizenz aktualisieren",
                LicenseStillPending = "Die Zahlung wurde noch nicht bestätigt. Versuchen Sie es gleich erneut.",
                SignInAndCheckLicense = "Lizenz prüfen",
                VerifyEmail = "E-Mail-Adresse bestätigen",
                SignInWithEmailCode = "Mit E-Mail-Code anmelden",
                SignInWithMicrosoft = "Mit Microsoft anmelden",
                AuthenticationMethodPrefix = "Anmeldemethode:",
                AuthenticationMethodMicrosoft = "Microsoft",
                AuthenticationMethodEmailDevice = "E-Mail-Code (Gerätesitzung)",
                AuthenticationMethodNone = "keine aktive Sitzung",
                EmailAuthenticationUnavailable = "Die Anmeldung per E-Mail-Code ist derzeit deaktiviert. Verwenden Sie die Microsoft-Anmeldung.",
                VerificationCodeHint = "Geben Sie den 6-stelligen Code aus der E-Mail ein.",
                SendCodeAgain = "Code erneut senden",
                ConfirmCode = "Code bestätigen",
                LogoutDevice = "Dieses Gerät abmelden",
                PromotionalCodeLabel = "Code",
                PromotionalCodeHint = "Geben Sie einen Aktionslizenzcode ein.",
                ActivatePromotionalCode = "Code aktivieren",
                PromotionalCodeActivated = "Die Aktionslizenz wurde aktiviert.",
                PromotionalCodeInvalid = "Der Aktionscode ist ungültig.",
                PromotionalCodeNotEligible = "Dieses Konto ist nicht für eine Aktionslizenz berechtigt.",
                LicenseTerms = "Lizenz",
                PrivacyPolicy = "Datenschutz",
                UpdateCheckUnavailable = "Die Update-Suche ist in dieser Ansicht nicht verfügbar.",
                CloseSettings = "Schließen"
            },

            ["FR"] = new PanelTexts
            {
                SummaryTab = "Résumé",
                TranslateTab = "Traduire",
                AiTaskTab = "Tâche IA",
                MessageTab = "Message",
                EmailSubjectLabel = "Objet",
                ReplyToEmail = "Répondre",
                NewEmail = "Nouveau",
                ForwardFollowUp = "Transférer",
                FormalTone = "Formel",
                NeutralTone = "Neutre",
                FriendlyTone = "Amical",
                CreatePromptAction = "Créer",
                GenerateAction = "Générer",
                CreateEmailAction = "Nouveau",
                SummarizeAction = "Résumer",
                TranslateAction = "Traduire",
                Generating = "Génération...",
                CancelGeneration = "Annuler",

                SettingsTitle = "Paramètres",
                VersionPrefix = "Version d'AiAssistant Lite :",
                UserPrefix = "Utilisateur :",
                UnknownValue = "inconnue",
                UnknownUser = "non identifié",
                LicenseTypePrefix = "Type de licence :",
                LicenseStatusPrefix = "Statut de la licence :",
                LicenseActiveValue = "Active",
                LicenseInactiveValue = "Inactive",
                LicenseValidUntilPrefix = "Valide jusqu'au :",
                LicenseUnknownValue = "non disponible",
                UiLanguageLabel = "Langue de l'application :",
                CancelSettings = "Annuler",
                SaveSettings = "Enregistrer",
                SettingsTooltip = "Paramètres",
                CheckUpdates = "Rechercher des mises à jour",
                CheckEmailSecurity = "Vérifier la sécurité",
                BuySubscription = "Commencer l’essai de 14 jours",
                RefreshLicense = "Actualiser la licence",
                LicenseStillPending = "Le paiement n'a pas encore été confirmé. Réessayez dans un instant.",
                SignInAndCheckLicense = "Vérifier la licence",
                VerifyEmail = "Vérifier l'adresse e-mail",
                SignInWithEmailCode = "Se connecter avec un code e-mail",
                SignInWithMicrosoft = "Se connecter avec Microsoft",
                AuthenticationMethodPrefix = "Méthode de connexion :",
                AuthenticationMethodMicrosoft = "Microsoft",
                AuthenticationMethodEmailDevice = "code e-mail (session de l'appareil)",
                AuthenticationMethodNone = "aucune session active",
                EmailAuthenticationUnavailable = "La connexion par code e-mail est actuellement désactivée. Utilisez la connexion Microsoft.",
                VerificationCodeHint = "Saisissez le code à 6 chiffres reçu par e-mail.",
                SendCodeAgain = "Renvoyer le code",
                ConfirmCode = "Confirmer le code",
                LogoutDevice = "Déconnecter cet appareil",
                PromotionalCodeLabel = "Code",
                PromotionalCodeHint = "Saisissez un code de licence promotionnelle.",
                ActivatePromotionalCode = "Activer le code",
                PromotionalCodeActivated = "La licence promotionnelle a été activée.",
                PromotionalCodeInvalid = "Le code promotionnel n’est pas valide.",
                PromotionalCodeNotEligible = "Ce compte n’est pas éligible à une licence promotionnelle.",
                LicenseTerms = "Licence",
                PrivacyPolicy = "Confidentialité",
                UpdateCheckUnavailable = "La recherche de mises à jour n'est pas disponible dans cette vue.",
                CloseSettings = "Fermer"
            }
        };
}
