/*
 * Checks how LegalDocuments picks between Polish and English legal texts and fills in the version,
 * so that a title and its terms never end up in different languages.
 */
extern alias WpfPages;

using WpfPages::AiAssistantLite.Shared;
using Xunit;

namespace AiAssistantLite.Tests
{
    public sealed class LegalDocumentsTests
    {
        /// <summary>
        /// Only the exact two-letter code "EN" selects English. Both "ENG" and null fall back to
        /// the Polish texts.
        /// </summary>
        [Theory]
        [InlineData("EN", true)]
        [InlineData("ENG", false)]
        [InlineData(null, false)]
        public void TitleAndTermsFollowTheSameLanguageChoice(string languageCode, bool english)
        {
            Assert.Equal(english ? LegalDocuments.EnglishLicenseTitle : LegalDocuments.LicenseTitle, LegalDocuments.GetLicenseTitle(languageCode));
            Assert.Equal(
                english ? LegalDocuments.GetEnglishLicenseTermsText("2.0") : LegalDocuments.GetLicenseTermsText("2.0"),
                LegalDocuments.GetLicenseTermsTextForLanguage("2.0", languageCode));
        }

        [Fact]
        public void VersionTextShowsTheVersionOrAPlaceholder()
        {
            Assert.Contains("2.0.1", LegalDocuments.GetLicenseTermsText("2.0.1"));
            // A blank version string is replaced by the Polish placeholder word rather than
            // printed as whitespace.
            Assert.Contains("nieokreślona", LegalDocuments.GetLicenseTermsText(" "));
            Assert.Contains("unspecified", LegalDocuments.GetEnglishLicenseTermsText(null));
            string bilingual = LegalDocuments.GetBilingualLicenseTermsText("3.1");
            // The bilingual text places its English part after the Polish terms heading.
            Assert.True(bilingual.IndexOf("ENGLISH VERSION") > bilingual.IndexOf("WARUNKI LICENCJI"));
            Assert.StartsWith(LegalDocuments.PrivacyPolicyTitle.ToUpperInvariant(), LegalDocuments.GetPrivacyPolicyText());
        }
    }
}
