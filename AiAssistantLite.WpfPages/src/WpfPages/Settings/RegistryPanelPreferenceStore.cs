/*
 * Stores panel preferences as values under one fixed key in the current user's registry hive.
 */
using Microsoft.Win32;

namespace AiAssistantLite.WpfPages.Settings;

internal sealed class RegistryPanelPreferenceStore : IPanelPreferenceStore
{
    private const string RegistryPath = "Software\\ValraTia\\AiAssistantLite";

    public string Read(string name)
    {
        using RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPath);

        // A missing key or value returns null, and any other stored value kind is turned into text
        // with ToString.
        return key?.GetValue(name)?.ToString();
    }

    public void Write(string name, string value)
    {
        using RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath);

        if (key == null)
        {
            return;
        }

        key.SetValue(name, value);
    }
}
