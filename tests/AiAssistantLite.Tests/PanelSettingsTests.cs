/*
 * Verifies PanelPreferences, which sits between the panel and an IPanelPreferenceStore. Saving
 * normalises the theme before writing it. Loading maps unknown or unreadable values to fixed
 * defaults (PL, Minimum, Light), and store exceptions never reach the caller. Most tests use an
 * in-memory store; one writes the real current-user registry key and restores it afterward. A last
 * test walks every public PanelTexts property for each supported language to catch a blank text.
 */
extern alias WpfPages;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using WpfPages::AiAssistantLite.WpfPages.Presentation;
using WpfPages::AiAssistantLite.WpfPages.Settings;
using Xunit;

namespace AiAssistantLite.Tests
{
    public sealed class PanelSettingsTests
    {
        [Fact]
        public void PreferencesAreKeptAndReadBackThroughTheStore()
        {
            MemoryStore store = new MemoryStore();
            PanelPreferences preferences = new PanelPreferences(store);

            preferences.SaveUiLanguageCode("DE");
            preferences.SaveSummaryMode("Standard");
            preferences.SaveThemeMode("dark");

            Assert.Equal("DE", preferences.LoadUiLanguageCode());
            Assert.Equal("Standard", preferences.LoadSummaryMode());
            // The theme is normalised on save, so lower-case "dark" is already stored as "Dark",
            // not only corrected when it is read back.
            Assert.Equal("Dark", store.Values["ThemeMode"]);
            Assert.Equal("Dark", preferences.LoadThemeMode());
        }

        [Fact]
        public void ThemeIsKeptWhereTheTaskPaneReadsItBeforeThePanelLoads()
        {
            const string paneKey = @"Software\ValraTia\AiAssistantLite";
            // Remembers the value already in the registry, or null when the key or value is
            // absent, so the finally block can put the key back as it was.
            object previous = Registry.CurrentUser.OpenSubKey(paneKey)?.GetValue("ThemeMode");
            try
            {
                new PanelPreferences(new RegistryPanelPreferenceStore()).SaveThemeMode("dark");

                Assert.Equal("Dark", Registry.CurrentUser.OpenSubKey(paneKey).GetValue("ThemeMode"));
            }
            finally
            {
                // CreateSubKey also opens an existing key, and DeleteValue with false does not
                // throw when the value was never there.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(paneKey))
                {
                    if (previous == null)
                    {
                        key.DeleteValue("ThemeMode", false);
                    }
                    else
                    {
                        key.SetValue("ThemeMode", previous);
                    }
                }
            }
        }

        /// <summary>
        /// A supported language code keeps its stored spelling ("eng" stays "eng"). Summary and
        /// theme are matched without regard to case and rewritten to their canonical form. Null or
        /// unrecognised values give the defaults.
        /// </summary>
        [Theory]
        [InlineData("XX", "nonsense", "nonsense", "PL", "Minimum", "Light")]
        [InlineData(null, null, null, "PL", "Minimum", "Light")]
        [InlineData("eng", "STANDARD", "DARK", "eng", "Standard", "Dark")]
        public void StoredValuesMapToSupportedOnes(string language, string summary, string theme, string expectedLanguage, string expectedSummary, string expectedTheme)
        {
            MemoryStore store = new MemoryStore();
            store.Values["UiLanguage"] = language;
            store.Values["SummaryMode"] = summary;
            store.Values["ThemeMode"] = theme;
            PanelPreferences preferences = new PanelPreferences(store);

            Assert.Equal(expectedLanguage, preferences.LoadUiLanguageCode());
            Assert.Equal(expectedSummary, preferences.LoadSummaryMode());
            Assert.Equal(expectedTheme, preferences.LoadThemeMode());
        }

        [Fact]
        public void FailingStoreGivesDefaultsAndDropsWrites()
        {
            // Both Read and Write throw here, so this shows that a store failure on load gives the
            // defaults and a failed save is swallowed.
            PanelPreferences preferences = new PanelPreferences(new FailingStore());

            preferences.SaveThemeMode("Dark");

            Assert.Equal("PL", preferences.LoadUiLanguageCode());
            Assert.Equal("Minimum", preferences.LoadSummaryMode());
            Assert.Equal("Light", preferences.LoadThemeMode());
            Assert.Throws<ArgumentNullException>(() => new PanelPreferences(null));
        }

        [Fact]
        public void EveryLanguageFillsEveryTextAndUnknownCodesFallBackToPolish()
        {
            PropertyInfo[] properties = typeof(PanelTexts).GetProperties();
            foreach (string code in new[] { "PL", "ENG", "ES", "DE", "FR" })
            {
                Assert.True(PanelTextCatalog.IsSupported(code));
                // The lookup ignores case, since the lower-cased code still finds a fully filled
                // set of texts.
                PanelTexts texts = PanelTextCatalog.Get(code.ToLowerInvariant());
                // The cast assumes every public PanelTexts property is a string; the code and
                // property name in the message say which text is blank.
                Assert.All(properties, property => Assert.False(string.IsNullOrWhiteSpace((string)property.GetValue(texts)), code + "." + property.Name));
            }

            // "EN" is not a supported code, so it gets the very same Polish object that null does;
            // the fallback returns one shared instance.
            Assert.Same(PanelTextCatalog.Get("PL"), PanelTextCatalog.Get("EN"));
            Assert.Same(PanelTextCatalog.Get("PL"), PanelTextCatalog.Get(null));
            Assert.False(PanelTextCatalog.IsSupported(null));
            Assert.NotEqual(PanelTextCatalog.Get("PL").SettingsTitle, PanelTextCatalog.Get("ENG").SettingsTitle);
        }

        private sealed class MemoryStore : IPanelPreferenceStore
        {
            /// <summary>
            /// Values may hold null entries, which Read returns just as it does a missing name.
            /// </summary>
            internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();

            public string Read(string name)
            {
                string value;
                return Values.TryGetValue(name, out value) ? value : null;
            }

            public void Write(string name, string value)
            {
                Values[name] = value;
            }
        }

        private sealed class FailingStore : IPanelPreferenceStore
        {
            public string Read(string name)
            {
                throw new UnauthorizedAccessException();
            }

            public void Write(string name, string value)
            {
                throw new UnauthorizedAccessException();
            }
        }
    }
}
