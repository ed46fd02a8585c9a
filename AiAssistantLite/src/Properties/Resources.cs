using System.Drawing;

namespace AiAssistantLite.Properties
{
    /// <summary>
    /// The add-in's embedded resources. The icon is a blank placeholder for the product's art.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// A new Icon on every call, so a caller may dispose what it gets.
        /// </summary>
        internal static Icon AiAssistant_Lite_multi
        {
            get
            {
                return new Icon(typeof(Resources).Assembly.GetManifestResourceStream(
                    "AiAssistantLite.Properties.AiAssistant_Lite_multi.ico"));
            }
        }
    }
}
