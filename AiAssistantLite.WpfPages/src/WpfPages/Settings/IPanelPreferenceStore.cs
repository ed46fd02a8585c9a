/*
 * Declares a store that reads and writes panel preferences as named strings.
 */
namespace AiAssistantLite.WpfPages.Settings
{
    internal interface IPanelPreferenceStore
    {
        string Read(string name);

        void Write(string name, string value);
    }
}
