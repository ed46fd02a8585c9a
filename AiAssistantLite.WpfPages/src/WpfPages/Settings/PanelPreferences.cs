/*
 * Loads and saves three panel preferences (UI language, summary mode and theme) through an
 * injected IPanelPreferenceStore. Values are normalized, so callers only ever see known ones. Read
 * and write errors from the store are swallowed, so a failing store behaves like an empty one.
 */
using AiAssistantLite.WpfPages.Presentation;

namespace AiAssistantLite.WpfPages.Settings;

internal sealed class PanelPreferences
{
    private readonly IPanelPreferenceStore store;

    internal PanelPreferences(IPanelPreferenceStore store)
    {
        this.store = store ?? throw new System.ArgumentNullException(nameof(store));
    }

    internal string LoadUiLanguageCode()
    {
        var language = ReadOrDefault("UiLanguage");

        // A missing, unreadable or unsupported value yields "PL". A supported value keeps its
        // stored casing, so "eng" stays "eng".
        return PanelTextCatalog.IsSupported(language) ? language : "PL";
    }

    internal void SaveUiLanguageCode(string code) =>
        TryWrite("UiLanguage", code);

    internal string LoadSummaryMode()
    {
        // Only "Standard", in any case, loads as Standard; missing or other values load as
        // Minimum.
        return string.Equals(
            ReadOrDefault("SummaryMode"),
            "Standard",
            System.StringComparison.OrdinalIgnoreCase)
            ? "Standard"
            : "Minimum";
    }

    /// <summary>
    /// Saving maps anything but "Minimum" to "Standard", so saving "foo" later loads as Standard.
    /// </summary>
    internal void SaveSummaryMode(string mode) =>
        TryWrite(
            "SummaryMode",
            string.Equals(mode, "Minimum", System.StringComparison.OrdinalIgnoreCase)
                ? "Minimum"
                : "Standard");

    internal string LoadThemeMode()
    {
        // Only "Dark", in any case, loads as Dark; everything else, including null, loads as
        // Light.
        return string.Equals(ReadOrDefault("ThemeMode"), "Dark", System.StringComparison.OrdinalIgnoreCase)
            ? "Dark"
            : "Light";
    }

    internal void SaveThemeMode(string mode) =>
        TryWrite(
            "ThemeMode",
            string.Equals(mode, "Dark", System.StringComparison.OrdinalIgnoreCase)
                ? "Dark"
                : "Light");

    private string ReadOrDefault(string name)
    {
        try
        {
            return store.Read(name);
        }
        catch
        {
            return null;
        }
    }

    private void TryWrite(string name, string value)
    {
        try
        {
            store.Write(name, value);
        }
        catch
        {
        }
    }
}
