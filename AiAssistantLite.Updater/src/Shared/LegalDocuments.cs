/*
 * Builds the fixed legal texts shown to users as plain strings: end user license terms in Polish
 * and in English, and a Polish-only data processing notice. Each text method appends hard-coded
 * paragraphs to a fresh StringBuilder, so nothing is shared between calls and they can be made in
 * any order. The program version is the only caller input that reaches any text, and a blank
 * version is replaced by a placeholder in the matching language. IsEnglish picks the license
 * language for both the title and the body. The bilingual method joins the two license texts
 * around a banner line.
 */
using System;
using System.Text;

namespace AiAssistantLite.Shared
{
    /// <summary>
    /// Holds only constants and static methods with no mutable fields, so every call returns a
    /// newly built string and earlier calls never influence later ones. Being internal, it is
    /// reachable only from inside its own assembly.
    /// </summary>
    internal static class LegalDocuments
    {
        /// <summary>
        /// Polish license title. GetLicenseTitle returns it for every language code that IsEnglish
        /// rejects, including null, empty or unrecognized codes such as "de" or "en-AU".
        /// </summary>
        public const string LicenseTitle = "Warunki licencji AiAssistant Lite";
        /// <summary>
        /// English license title, returned only when IsEnglish matches one of its accepted codes.
        /// </summary>
        public const string EnglishLicenseTitle = "AiAssistant Lite License Terms";
        /// <summary>
        /// Title of the data processing notice. It has no English variant, which matches the
        /// Polish-only body of GetPrivacyPolicyText. The same wording is typed again in section 7
        /// of the Polish license text instead of being taken from this constant. The notice writes
        /// its own heading in upper case. Renaming the document therefore means editing all three
        /// places.
        /// </summary>
        public const string PrivacyPolicyTitle = "Informacja o przetwarzaniu danych / Polityka prywatności";

        /// <summary>
        /// Returns the complete Polish license text. Each AppendLine writes one paragraph followed
        /// by Environment.NewLine, and each empty AppendLine adds a blank separator line. The
        /// result is plain text with paragraphs split by one empty line and a trailing line break
        /// after the final sentence. The version passes through GetVersionText. The sections mirror
        /// GetEnglishLicenseTermsText one to one, so any change to wording, figures or sections
        /// must be made in both methods.
        /// </summary>
        public static string GetLicenseTermsText(string version)
        {
            // A StringBuilder gathers the paragraphs so the long text is assembled in one buffer
            // instead of producing a new string at every concatenation.
            var text = new StringBuilder();
            // Heading lines come first, then the document metadata, then the numbered sections.
            // The empty AppendLine after the program name sets the heading apart from the
            // metadata.
            text.AppendLine("WARUNKI LICENCJI UŻYTKOWNIKA KOŃCOWEGO");
            text.AppendLine("AiAssistant Lite");
            text.AppendLine();
            // The document version and effective-from lines are literal text and do not depend on
            // the version parameter. When the terms are revised they must be edited here and in
            // the English header together.
            text.AppendLine("Wersja dokumentu: 2026.08.26");
            text.AppendLine("Obowiązuje od: 26 sierpnia 2026 r.");
            // The only caller-dependent line. For version "1.4.2" it prints that string unchanged;
            // for null or "   " it prints the Polish placeholder from GetVersionText.
            text.AppendLine("Wersja Programu: " + GetVersionText(version));
            // The provider identity, address and support contact are repeated verbatim in the
            // English header and in the privacy notice, and the support contact also appears in
            // section 6. A change must be applied to every copy.
            text.AppendLine("Dostawca i licencjodawca: Sample Works Jan Wzorek, NIP 0000000000");
            text.AppendLine("Adres: ul. Przykładowa 1/1, 00-000 Kraków, Polska");
            text.AppendLine("Kontakt i wsparcie: support@sampleworks.example");
            text.AppendLine();
            // Section numbers are typed into the headings rather than generated. Inserting or
            // removing a section means renumbering the following headings by hand, in both
            // languages.
            text.AppendLine("1. Postanowienia ogólne");
            text.AppendLine();
            text.AppendLine("Niniejsze warunki licencji określają zasady korzystania z programu AiAssistant Lite, dodatku do Microsoft Outlook, dalej: „Program”.");
            text.AppendLine();
            text.AppendLine("Instalując, aktualizując lub korzystając z Programu, użytkownik potwierdza, że zapoznał się z niniejszymi warunkami i akceptuje je. Jeśli użytkownik nie akceptuje warunków licencji, nie powinien instalować ani używać Programu.");
            text.AppendLine();
            text.AppendLine("2. Charakter Programu");
            text.AppendLine();
            text.AppendLine("AiAssistant Lite jest dodatkiem do Microsoft Outlook wspierającym pracę z wiadomościami e-mail, w szczególności analizowanie, streszczanie, tłumaczenie oraz przygotowywanie szkiców odpowiedzi lub nowych wiadomości z użyciem usług sztucznej inteligencji.");
            text.AppendLine();
            text.AppendLine("Program nie wysyła wiadomości e-mail automatycznie. Treść wygenerowana przez Program powinna zostać sprawdzona przez użytkownika przed użyciem, wysłaniem lub przekazaniem dalej.");
            text.AppendLine();
            // Section 3 is the longest section. Its paragraphs line up one to one with the English
            // section 3. Each paragraph is a single AppendLine, so it breaks only where the
            // displaying control wraps it.
            text.AppendLine("3. Udzielenie licencji, zawarcie umowy, trial i subskrypcja");
            text.AppendLine();
            text.AppendLine("Dostawca udziela użytkownikowi niewyłącznej, niezbywalnej i ograniczonej licencji na instalowanie i używanie Programu zgodnie z jego przeznaczeniem oraz niniejszymi warunkami.");
            text.AppendLine();
            text.AppendLine("Informacje o Programie i subskrypcji przedstawione na stronie internetowej lub w Programie umożliwiają użytkownikowi wybranie planu i przejście do checkout Paddle. Przed złożeniem zamówienia użytkownik może sprawdzić i poprawić dane zamówienia oraz zapoznać się z ceną, walutą, okresem rozliczeniowym, podatkami, warunkami triala lub promocji, zasadami automatycznego odnowienia i wymaganymi warunkami umownymi. Zamówienie odpłatne jest składane przez użycie w checkout przycisku lub równoważnej funkcji wyraźnie wskazującej obowiązek zapłaty.");
            text.AppendLine();
            text.AppendLine("Paddle jest Merchant of Record dla odpłatnego zakupu. Oznacza to, że właściwy podmiot Paddle wskazany w checkout i potwierdzeniu transakcji przyjmuje zamówienie i płatność, obsługuje rozliczenie podatków, wystawia potwierdzenie zakupu oraz realizuje zwroty, anulowanie subskrypcji i inne sprawy dotyczące transakcji zgodnie z warunkami Paddle i bezwzględnie obowiązującymi przepisami. Sample Works Jan Wzorek pozostaje Dostawcą i licencjodawcą Programu: udziela licencji, zapewnia dostęp do usługi oraz świadczy wsparcie dotyczące Programu.");
            text.AppendLine();
            text.AppendLine("Użytkownik zawiera z Paddle umowę dotyczącą zakupu lub subskrypcji przez ukończenie transakcji w Paddle Checkout, zgodnie z warunkami Paddle Buyer Terms udostępnianymi w checkout. Po potwierdzeniu płatności Paddle przekazuje potwierdzenie transakcji w wiadomości e-mail lub w innym trwałym formacie elektronicznym. Niniejsze warunki licencji obowiązują między użytkownikiem a Sample Works Jan Wzorek po ich zaakceptowaniu, a prawo do korzystania z płatnych funkcji powstaje po aktywacji odpowiedniej licencji. Samo przejście ze strony internetowej lub Programu do checkout nie powoduje zawarcia umowy ani obciążenia użytkownika.");
            text.AppendLine();
            text.AppendLine("Aktualna cena subskrypcji, waluta, okres rozliczeniowy, podatki oraz warunki ewentualnej promocji są przedstawiane użytkownikowi na stronie oferty i w checkout Paddle bezpośrednio przed złożeniem zamówienia. Dla danego zakupu obowiązuje cena zaakceptowana w checkout i wskazana w potwierdzeniu transakcji. Po zakończeniu promocji stosowana jest cena oraz termin rozpoczęcia naliczania opłat przedstawione przed zakupem.");
            text.AppendLine();
            text.AppendLine("Zmiana ceny przyszłych okresów subskrypcji zostanie zakomunikowana z odpowiednim wyprzedzeniem. Użytkownik może anulować subskrypcję przed wejściem zmiany w życie.");
            text.AppendLine();
            // The trial length here is plain text, and the English copy states the same number.
            // Neither is read from any setting, so a different trial length must be written into
            // both.
            text.AppendLine("Jeżeli dla wybranego planu oferowany jest 14-dniowy trial wymagający podania metody płatności w Paddle, brak anulowania przed jego końcem powoduje rozpoczęcie płatnej subskrypcji na warunkach przedstawionych i zaakceptowanych w checkout. Trial jest handlowym okresem próbnym i nie jest tym samym co ustawowe prawo konsumenta do odstąpienia od umowy. Rozpoczęcie, zakończenie ani niewykorzystanie triala nie zastępuje i nie ogranicza prawa odstąpienia ani innych praw konsumenta wynikających z bezwzględnie obowiązujących przepisów.");
            text.AppendLine();
            text.AppendLine("Dostawca może udostępniać czasowe licencje promocyjne aktywowane kodem. Taka licencja nie wymaga podania metody płatności w Paddle, obowiązuje do daty pokazanej w Programie i nie powoduje automatycznego rozpoczęcia płatnej subskrypcji.");
            text.AppendLine();
            text.AppendLine("Licencja nie przenosi na użytkownika praw własności do Programu, kodu źródłowego, znaków towarowych, dokumentacji ani innych elementów objętych prawami własności intelektualnej.");
            text.AppendLine();
            text.AppendLine("4. Ograniczenia");
            text.AppendLine();
            // Items a) to g) are appended with no empty lines between them, so they stay together
            // as one list under this lead-in line.
            text.AppendLine("Użytkownik nie może:");
            text.AppendLine("a) kopiować, rozpowszechniać, sprzedawać, wynajmować ani sublicencjonować Programu bez zgody Dostawcy,");
            text.AppendLine("b) modyfikować, dekompilować, deasemblować ani podejmować prób odtworzenia kodu źródłowego Programu, z wyjątkiem przypadków dozwolonych przez bezwzględnie obowiązujące przepisy prawa,");
            text.AppendLine("c) usuwać informacji o prawach autorskich, znakach towarowych lub pochodzeniu Programu,");
            text.AppendLine("d) używać Programu w sposób naruszający przepisy prawa, prawa osób trzecich, tajemnicę przedsiębiorstwa, zasady poufności lub obowiązki wynikające z umów,");
            text.AppendLine("e) używać Programu do przetwarzania danych, których użytkownik nie ma prawa przetwarzać.");
            text.AppendLine("f) uzyskiwać dostępu do backendu, API lub funkcji AI Programu za pomocą zewnętrznych aplikacji, skryptów, botów albo narzędzi automatyzujących, chyba że Dostawca wyraźnie udokumentował i dopuścił taki sposób integracji,");
            text.AppendLine("g) udostępniać tokenów dostępowych, danych logowania lub dostępu do konta innym osobom, obchodzić limitów, zakładać kont w celu wielokrotnego wykorzystania triala ani wykonywać testów obciążeniowych bez uprzedniej pisemnej zgody Dostawcy.");
            text.AppendLine();
            text.AppendLine("5. Limity korzystania z funkcji AI");
            text.AppendLine();
            text.AppendLine("Funkcje AI podlegają limitom mierzonym łączną liczbą tokenów wejściowych i wyjściowych raportowanych przez dostawcę modelu. Tokeny mogą obejmować tekst, instrukcje techniczne, wynik modelu, tokeny rozumowania oraz - po udostępnieniu takiej funkcji - obrazy lub inne pliki.");
            text.AppendLine();
            // The token limits, request length and response length are literal text that uses a
            // space as the thousands separator; the English copy writes the same figures with
            // commas. Changing an enforced limit elsewhere does not update these strings.
            text.AppendLine("Początkowy limit wynosi 150 000 tokenów w każdym miesiącu kalendarzowym UTC podczas triala oraz 600 000 tokenów w każdym miesiącu kalendarzowym UTC dla miesięcznej subskrypcji. Maksymalna długość tekstu pojedynczego żądania wynosi 100 000 znaków, a maksymalna długość odpowiedzi modelu wynosi 2 000 tokenów. Limity nie oznaczają gwarantowanej liczby wiadomości lub operacji, ponieważ zużycie zależy od długości i rodzaju danych oraz działania modelu.");
            text.AppendLine();
            text.AppendLine("Po wyczerpaniu limitu funkcje AI mogą zostać automatycznie wstrzymane do rozpoczęcia kolejnego okresu rozliczania użycia. Dostawca nie nalicza automatycznej opłaty za tokeny ponad limit bez odrębnej, wyraźnej zgody użytkownika.");
            text.AppendLine();
            text.AppendLine("Dostawca może zmienić limity z ważnej przyczyny, w szczególności z powodu zmiany cen lub zasad dostawcy AI, bezpieczeństwa, przeciwdziałania nadużyciom, parametrów technicznych albo konieczności utrzymania stabilności usługi. Użytkownik zostanie poinformowany o zmianie w sposób jasny. Jeżeli zmiana wpływa na konsumenta negatywnie w stopniu większym niż nieznaczny, zachowuje on prawa wynikające z bezwzględnie obowiązujących przepisów, w tym prawo do zakończenia umowy, gdy prawo tak stanowi.");
            text.AppendLine();
            text.AppendLine("6. Nadużycia, czasowe ograniczenie i blokada dostępu");
            text.AppendLine();
            text.AppendLine("Dostawca może zastosować środki proporcjonalne do stwierdzonego ryzyka, w tym ograniczenie częstotliwości, czasową blokadę funkcji AI albo zakończenie dostępu, jeżeli istnieją uzasadnione podstawy wskazujące na naruszenie niniejszych warunków, obejście zabezpieczeń, nieuprawnioną automatyzację, udostępnienie danych dostępowych, oszustwo lub działanie powodujące istotne zagrożenie dla bezpieczeństwa, dostępności albo kosztów usługi.");
            text.AppendLine();
            text.AppendLine("W pilnym przypadku związanym z bezpieczeństwem lub ryzykiem znacznych kosztów Dostawca może zastosować niezwłoczną blokadę tymczasową, a następnie zweryfikować jej zasadność. W pozostałych przypadkach Dostawca powinien, o ile jest to rozsądnie możliwe, poinformować użytkownika o problemie i umożliwić jego usunięcie przed trwałym zakończeniem dostępu.");
            text.AppendLine();
            // The support contact is repeated here from the header block, so edits to it must
            // reach this line too.
            text.AppendLine("Użytkownik może zwrócić się o ponowne rozpatrzenie blokady na adres support@sampleworks.example. Komunikat dla użytkownika nie musi ujawniać szczegółów zabezpieczeń ani informacji, których ujawnienie ułatwiłoby obejście ochrony. Zastosowanie blokady nie ogranicza praw konsumenta wynikających z bezwzględnie obowiązujących przepisów. W przypadku odpłatnej usługi Dostawca oceni także konieczność zatrzymania odnowienia subskrypcji, jej zakończenia lub odpowiedniego rozliczenia okresu niedostępności.");
            text.AppendLine();
            text.AppendLine("7. Usługi zewnętrzne i sztuczna inteligencja");
            text.AppendLine();
            text.AppendLine("Program może korzystać z zewnętrznych usług API, w tym usług dostawców modeli sztucznej inteligencji, w celu realizacji funkcji takich jak streszczanie, tłumaczenie lub generowanie treści.");
            text.AppendLine();
            text.AppendLine("Użytkownik przyjmuje do wiadomości, że treści przekazane do analizy lub przetworzenia mogą zostać wysłane do zewnętrznego dostawcy usługi AI w zakresie niezbędnym do wykonania wybranej funkcji.");
            text.AppendLine();
            // This cross-reference names the notice with the same wording held in
            // PrivacyPolicyTitle, typed out again inside Polish-style quotation marks.
            text.AppendLine("Szczegółowe informacje o przetwarzaniu danych osobowych znajdują się w dokumencie „Informacja o przetwarzaniu danych / Polityka prywatności”.");
            text.AppendLine();
            text.AppendLine("8. Odpowiedzialność za treści");
            text.AppendLine();
            text.AppendLine("Wyniki generowane przez Program mogą być niepełne, nieaktualne, niedokładne lub nieodpowiednie do konkretnej sytuacji. Program jest narzędziem pomocniczym i nie zastępuje samodzielnej oceny użytkownika.");
            text.AppendLine();
            text.AppendLine("Użytkownik ponosi odpowiedzialność za sprawdzenie, edycję, zatwierdzenie i użycie treści wygenerowanych przez Program, w szczególności przed wysłaniem wiadomości e-mail lub podjęciem decyzji biznesowej.");
            text.AppendLine();
            // The consent-to-update statement in section 9 matches the closing paragraph, which
            // treats accepting the terms as agreeing to installation or update.
            text.AppendLine("9. Aktualizacje");
            text.AppendLine();
            text.AppendLine("Program może sprawdzać dostępność aktualizacji oraz proponować instalację nowszej wersji. Instalacja aktualizacji wymaga zgody użytkownika.");
            text.AppendLine();
            text.AppendLine("10. Brak gwarancji");
            text.AppendLine();
            text.AppendLine("Program jest dostarczany w stanie „takim, jaki jest”, bez gwarancji nieprzerwanego działania, braku błędów, zgodności z każdym środowiskiem użytkownika lub przydatności do określonego celu, chyba że bezwzględnie obowiązujące przepisy prawa stanowią inaczej.");
            text.AppendLine();
            text.AppendLine("11. Ograniczenie odpowiedzialności");
            text.AppendLine();
            text.AppendLine("W najszerszym zakresie dopuszczalnym przez prawo Dostawca nie ponosi odpowiedzialności za szkody pośrednie, utracone korzyści, utratę danych, przerwy w pracy, błędne decyzje podjęte na podstawie wygenerowanych treści ani skutki użycia Programu niezgodnie z jego przeznaczeniem.");
            text.AppendLine();
            // The external services named in this paragraph are plain text. The English section 11
            // lists the same services and must be kept in step with this one.
            text.AppendLine("Program zależy od usług zewnętrznych, w szczególności Microsoft, OpenAI, Paddle, dostawców hostingu, bazy danych, poczty i łączności. Dostawca nie odpowiada za awarię, utratę dostępności ani incydent bezpieczeństwa w systemie niezależnego podmiotu trzeciego w zakresie, w jakim zdarzenie pozostawało poza kontrolą Dostawcy i nie wynikało z naruszenia przez Dostawcę własnych obowiązków, w tym obowiązku należytego wyboru, konfiguracji i nadzoru nad dostawcą oraz prawidłowej reakcji na znane naruszenie.");
            text.AppendLine();
            text.AppendLine("Odpowiedzialność za naruszenie ochrony danych jest ustalana zgodnie z rzeczywistą rolą i wpływem każdego uczestniczącego podmiotu, właściwymi umowami oraz bezwzględnie obowiązującymi przepisami. Żadne postanowienie licencji nie wyłącza ani nie ogranicza odpowiedzialności, której nie można skutecznie wyłączyć, praw osób wynikających z RODO ani uprawnień konsumenta.");
            text.AppendLine();
            text.AppendLine("12. Prawa osób trzecich");
            text.AppendLine();
            text.AppendLine("Microsoft, Outlook, Office, Microsoft 365 i Windows są znakami towarowymi lub nazwami należącymi do Microsoft Corporation lub jej podmiotów powiązanych.");
            text.AppendLine();
            text.AppendLine("AiAssistant Lite jest niezależnym dodatkiem współpracującym z Microsoft Outlook. Program nie jest produktem Microsoft, a Dostawca nie twierdzi, że Microsoft sponsoruje, zatwierdza lub wspiera Program, chyba że wyraźnie wskazano inaczej.");
            text.AppendLine();
            text.AppendLine("13. Zakończenie licencji");
            text.AppendLine();
            text.AppendLine("Licencja obowiązuje do czasu jej zakończenia. Użytkownik może zakończyć korzystanie z Programu przez jego odinstalowanie.");
            text.AppendLine();
            text.AppendLine("Zakończenie licencji lub blokada dostępu nie pozbawia konsumenta prawa do odstąpienia, reklamacji, obniżenia ceny, zwrotu ani innych uprawnień, które przysługują mu na podstawie bezwzględnie obowiązujących przepisów.");
            text.AppendLine();
            text.AppendLine("14. Postanowienia końcowe");
            text.AppendLine();
            text.AppendLine("Jeśli którekolwiek postanowienie niniejszej licencji okaże się nieważne lub nieskuteczne, pozostałe postanowienia pozostają w mocy.");
            text.AppendLine();
            text.AppendLine("Z zastrzeżeniem praw konsumenta oraz bezwzględnie obowiązujących przepisów dotyczących właściwości sądu, wszelkie spory wynikające z Programu lub niniejszych warunków albo z nimi związane będą rozpoznawane przez sądy właściwe dla Krakowa, Polska. Postanowienie to nie ogranicza prawa konsumenta do wytoczenia powództwa przed sądem właściwym na podstawie obowiązujących przepisów ani nie zmienia właściwości wyłącznej.");
            text.AppendLine();
            text.AppendLine("Akceptując niniejsze warunki, użytkownik potwierdza, że rozumie zasady korzystania z Programu i zgadza się na instalację lub aktualizację AiAssistant Lite.");
            // Converting once at the end yields the whole document. Because the last call was
            // AppendLine, the string ends with Environment.NewLine, which adds to the spacing in
            // GetBilingualLicenseTermsText.
            return text.ToString();
        }

        /// <summary>
        /// Returns the English license text with the same structure as GetLicenseTermsText:
        /// matching header fields, fourteen numbered sections in the same order and the same
        /// paragraph breaks. The version passes through GetEnglishVersionText, so a blank version
        /// prints "unspecified". Several strings contain typographic quotation marks, and the
        /// address keeps Polish diacritics. The source file must stay in an encoding that preserves
        /// these characters, such as UTF-8, or they will be garbled in the output.
        /// </summary>
        public static string GetEnglishLicenseTermsText(string version)
        {
            // Same single-buffer assembly as the Polish method, so the output has the same
            // paragraph spacing.
            var text = new StringBuilder();
            text.AppendLine("END USER LICENSE TERMS");
            text.AppendLine("AiAssistant Lite");
            text.AppendLine();
            // The document version and effective-from lines are literal and must match the Polish
            // header whenever the terms are revised.
            text.AppendLine("Document version: 2026.08.26");
            text.AppendLine("Effective from: 26 August 2026");
            // Prints the version unchanged, or "unspecified" when it is null, empty or whitespace
            // only.
            text.AppendLine("Program version: " + GetEnglishVersionText(version));
            // This line spells out the tax identifier type, which the Polish header gives only as
            // an abbreviation. Otherwise the header fields match one to one.
            text.AppendLine("Provider and licensor: Sample Works Jan Wzorek, Polish tax identification number (NIP) 0000000000");
            text.AppendLine("Address: ul. Przykładowa 1/1, 00-000 Kraków, Poland");
            text.AppendLine("Contact and support: support@sampleworks.example");
            text.AppendLine();
            // The section headings keep the Polish numbering, so a section can be found by the
            // same number in either language.
            text.AppendLine("1. General provisions");
            text.AppendLine();
            // The defined term is wrapped in typographic single quotes, while the Polish text uses
            // Polish-style quotes. Both depend on the file encoding preserving them.
            text.AppendLine("These license terms govern the use of AiAssistant Lite, an add-in for Microsoft Outlook, hereinafter referred to as the ‘Program’.");
            text.AppendLine();
            text.AppendLine("By installing, updating, or using the Program, the user confirms that they have read and accepted these terms. If the user does not accept the license terms, they should not install or use the Program.");
            text.AppendLine();
            text.AppendLine("2. Nature of the Program");
            text.AppendLine();
            text.AppendLine("AiAssistant Lite is an add-in for Microsoft Outlook that assists with email-related work, including analysing, summarising, and translating messages and preparing draft replies or new messages using artificial intelligence services.");
            text.AppendLine();
            text.AppendLine("The Program does not send email messages automatically. Content generated by the Program should be reviewed by the user before it is used, sent, or forwarded.");
            text.AppendLine();
            text.AppendLine("3. Grant of licence, contract formation, trial, and subscription");
            text.AppendLine();
            text.AppendLine("The Provider grants the user a non-exclusive, non-transferable, limited licence to install and use the Program in accordance with its intended purpose and these terms.");
            text.AppendLine();
            text.AppendLine("Information about the Program and subscription presented on the website or in the Program enables the user to select a plan and proceed to Paddle Checkout. Before placing an order, the user can review and correct the order details and read the price, currency, billing period, taxes, trial or promotion terms, automatic renewal rules, and the required contractual terms. A paid order is placed by using a button or equivalent function in checkout that clearly indicates an obligation to pay.");
            text.AppendLine();
            text.AppendLine("Paddle is the Merchant of Record for paid purchases. This means that the relevant Paddle entity identified in checkout and in the transaction confirmation accepts the order and payment, handles tax settlement, issues the purchase confirmation, and processes refunds, subscription cancellations, and other transaction-related matters in accordance with Paddle’s terms and mandatory law. Sample Works Jan Wzorek remains the Provider and licensor of the Program: it grants the licence, provides access to the service, and delivers support relating to the Program.");
            text.AppendLine();
            text.AppendLine("The user enters into a contract with Paddle for the purchase or subscription by completing a Transaction in Paddle Checkout, in accordance with the Paddle Buyer Terms made available in checkout. Once payment is confirmed, Paddle provides the transaction confirmation by email or in another durable electronic format. These licence terms apply between the user and Sample Works Jan Wzorek once accepted, and the right to use paid features begins when the relevant licence is activated. Merely proceeding from the website or the Program to checkout does not conclude a contract or result in a charge.");
            text.AppendLine();
            text.AppendLine("The current subscription price, currency, billing period, taxes, and the terms of any promotion are presented to the user on the offer page and in Paddle Checkout immediately before the order is placed. For a given purchase, the price accepted in checkout and stated in the transaction confirmation applies. When a promotion ends, the price and the date from which charges begin that were presented before purchase apply.");
            text.AppendLine();
            text.AppendLine("Any change to the price for future subscription periods will be communicated with appropriate advance notice. The user may cancel the subscription before the change takes effect.");
            text.AppendLine();
            text.AppendLine("If the selected plan includes a 14-day trial that requires a payment method to be provided to Paddle, failure to cancel before the trial ends starts the paid subscription on the terms presented and accepted in checkout. The trial is a commercial trial period and is not the same as a consumer’s statutory right to withdraw from a contract. Starting, ending, or not using the trial does not replace or restrict any right of withdrawal or other consumer rights arising under mandatory law.");
            text.AppendLine();
            text.AppendLine("The Provider may offer time-limited promotional licences activated with a code. Such a licence does not require a payment method to be provided to Paddle, remains valid until the date shown in the Program, and does not automatically start a paid subscription.");
            text.AppendLine();
            text.AppendLine("The licence does not transfer to the user any ownership rights in the Program, source code, trademarks, documentation, or other intellectual property.");
            text.AppendLine();
            text.AppendLine("4. Restrictions");
            text.AppendLine();
            // Items a) to g) mirror the Polish list. Each ends with a semicolon except the last,
            // which ends with a full stop.
            text.AppendLine("The user may not:");
            text.AppendLine("a) copy, distribute, sell, rent, or sublicense the Program without the Provider’s consent;");
            text.AppendLine("b) modify, decompile, disassemble, or attempt to reconstruct the Program’s source code, except where permitted by mandatory law;");
            text.AppendLine("c) remove copyright, trademark, or origin notices from the Program;");
            text.AppendLine("d) use the Program in a manner that violates the law, third-party rights, trade secrets, confidentiality obligations, or contractual duties;");
            text.AppendLine("e) use the Program to process data that the user has no right to process;");
            text.AppendLine("f) access the Program’s backend, API, or AI features through external applications, scripts, bots, or automation tools unless the Provider has expressly documented and permitted such integration;");
            text.AppendLine("g) share access tokens, login credentials, or account access with other persons, circumvent limits, create accounts to use the trial repeatedly, or conduct load testing without the Provider’s prior written consent.");
            text.AppendLine();
            text.AppendLine("5. AI feature usage limits");
            text.AppendLine();
            text.AppendLine("AI feature usage is subject to limits measured by the combined number of input and output tokens reported by the model provider. Tokens may include text, technical instructions, model output, reasoning tokens, and—when such functionality becomes available—images or other files.");
            text.AppendLine();
            // Same figures as Polish section 5, written with comma thousands separators. Like the
            // Polish copy, they are literal text and do not follow any enforced configuration.
            text.AppendLine("The initial limit is 150,000 tokens in each UTC calendar month during the trial and 600,000 tokens in each UTC calendar month for a monthly subscription. The maximum length of text in a single request is 100,000 characters, and the maximum model response length is 2,000 tokens. These limits do not guarantee a specific number of messages or operations because usage depends on the length and type of data and on the model’s operation.");
            text.AppendLine();
            text.AppendLine("Once a limit has been reached, AI features may be suspended automatically until the next usage accounting period begins. The Provider will not automatically charge for tokens above the limit without the user’s separate, explicit consent.");
            text.AppendLine();
            text.AppendLine("The Provider may change the limits for an important reason, including changes to the AI provider’s prices or rules, security requirements, abuse prevention, technical parameters, or the need to maintain service stability. The user will be clearly informed of the change. If a change has a more than minor adverse effect on a consumer, the consumer retains the rights provided by mandatory law, including the right to terminate the contract where the law so provides.");
            text.AppendLine();
            text.AppendLine("6. Abuse, temporary restriction, and blocking of access");
            text.AppendLine();
            text.AppendLine("The Provider may apply measures proportionate to the identified risk, including rate limiting, temporary blocking of AI features, or termination of access, where there are reasonable grounds indicating a breach of these terms, circumvention of safeguards, unauthorised automation, sharing of access credentials, fraud, or conduct creating a material risk to the security, availability, or cost of the service.");
            text.AppendLine();
            text.AppendLine("In an urgent case involving security or a risk of significant cost, the Provider may impose an immediate temporary block and then review whether it was justified. In other cases, where reasonably possible, the Provider should inform the user of the issue and allow it to be remedied before access is permanently terminated.");
            text.AppendLine();
            // The support contact is repeated from the header, so edits to it must reach this line
            // too.
            text.AppendLine("The user may request reconsideration of a block by contacting support@sampleworks.example. A notice to the user need not disclose security details or information that would facilitate circumvention of safeguards. A block does not limit consumer rights arising under mandatory law. For a paid service, the Provider will also assess whether subscription renewal should be stopped, the subscription terminated, or the period of unavailability otherwise accounted for.");
            text.AppendLine();
            text.AppendLine("7. External services and artificial intelligence");
            text.AppendLine();
            text.AppendLine("The Program may use external API services, including artificial intelligence model providers, to perform functions such as summarisation, translation, or content generation.");
            text.AppendLine();
            text.AppendLine("The user acknowledges that content submitted for analysis or processing may be sent to an external AI service provider to the extent necessary to perform the selected function.");
            text.AppendLine();
            // Refers to the notice by an English title, while GetPrivacyPolicyText produces only
            // the Polish version of that notice.
            text.AppendLine("Detailed information about the processing of personal data is provided in the ‘Data Processing Information / Privacy Policy’.");
            text.AppendLine();
            text.AppendLine("8. Responsibility for content");
            text.AppendLine();
            text.AppendLine("Results generated by the Program may be incomplete, outdated, inaccurate, or unsuitable for a particular situation. The Program is an assistive tool and does not replace the user’s independent judgement.");
            text.AppendLine();
            text.AppendLine("The user is responsible for reviewing, editing, approving, and using content generated by the Program, particularly before sending an email or making a business decision.");
            text.AppendLine();
            text.AppendLine("9. Updates");
            text.AppendLine();
            text.AppendLine("The Program may check for available updates and offer to install a newer version. Installing an update requires the user’s consent.");
            text.AppendLine();
            text.AppendLine("10. No warranty");
            text.AppendLine();
            text.AppendLine("The Program is provided ‘as is’, without a guarantee of uninterrupted operation, freedom from errors, compatibility with every user environment, or fitness for a particular purpose, unless mandatory law provides otherwise.");
            text.AppendLine();
            text.AppendLine("11. Limitation of liability");
            text.AppendLine();
            text.AppendLine("To the fullest extent permitted by law, the Provider is not liable for indirect loss, loss of profit, loss of data, business interruption, incorrect decisions made on the basis of generated content, or consequences of using the Program contrary to its intended purpose.");
            text.AppendLine();
            text.AppendLine("The Program depends on external services, including Microsoft, OpenAI, Paddle, and providers of hosting, databases, email, and connectivity. The Provider is not liable for a failure, loss of availability, or security incident in an independent third party’s system to the extent that the event was outside the Provider’s control and did not result from the Provider’s breach of its own obligations, including the duty to exercise due care in selecting, configuring, and supervising providers and to respond appropriately to a known breach.");
            text.AppendLine();
            // This paragraph pairs with the Polish one that names the same regulation by its
            // Polish abbreviation, RODO.
            text.AppendLine("Liability for a personal data breach is determined according to the actual role and influence of each participating entity, the applicable agreements, and mandatory law. Nothing in these terms excludes or limits liability that cannot lawfully be excluded, data subject rights under the GDPR, or consumer rights.");
            text.AppendLine();
            text.AppendLine("12. Third-party rights");
            text.AppendLine();
            text.AppendLine("Microsoft, Outlook, Office, Microsoft 365, and Windows are trademarks or names belonging to Microsoft Corporation or its affiliates.");
            text.AppendLine();
            text.AppendLine("AiAssistant Lite is an independent add-in that works with Microsoft Outlook. The Program is not a Microsoft product, and the Provider does not claim that Microsoft sponsors, approves, or supports the Program unless expressly stated otherwise.");
            text.AppendLine();
            text.AppendLine("13. Termination of the licence");
            text.AppendLine();
            text.AppendLine("The licence remains in force until terminated. The user may stop using the Program by uninstalling it.");
            text.AppendLine();
            text.AppendLine("Termination of the licence or blocking of access does not deprive a consumer of any right of withdrawal, complaint, price reduction, refund, or other rights available under mandatory law.");
            text.AppendLine();
            text.AppendLine("14. Final provisions");
            text.AppendLine();
            text.AppendLine("If any provision of these terms is found to be invalid or unenforceable, the remaining provisions remain in force.");
            text.AppendLine();
            text.AppendLine("Subject to consumer rights and mandatory rules on court jurisdiction, any dispute arising out of or in connection with the Program or these terms will be heard by the courts having jurisdiction over Kraków, Poland. This provision does not restrict a consumer’s right to bring proceedings before any court having jurisdiction under applicable law and does not alter exclusive jurisdiction.");
            text.AppendLine();
            // The closing sentence corresponds to the Polish closing paragraph.
            text.AppendLine("By accepting these terms, the user confirms that they understand the rules governing the use of the Program and agree to the installation or update of AiAssistant Lite.");
            // The result ends with a line break from the last AppendLine, so the bilingual text
            // also ends with one.
            return text.ToString();
        }

        /// <summary>
        /// Chooses the title shown with the license. For example, "en-gb" passes IsEnglish and
        /// yields EnglishLicenseTitle, while "pl", "de", "" or null yield LicenseTitle. Using the
        /// same IsEnglish test as GetLicenseTermsTextForLanguage keeps the title and the body in
        /// one language for any given code.
        /// </summary>
        public static string GetLicenseTitle(string languageCode)
        {
            return IsEnglish(languageCode) ? EnglishLicenseTitle : LicenseTitle;
        }

        /// <summary>
        /// Returns the license body in the language picked by IsEnglish and passes the version
        /// through unchanged. Only the selected text is built. Any code not recognized as English,
        /// null included, yields the Polish text, so Polish is the default.
        /// </summary>
        public static string GetLicenseTermsTextForLanguage(string version, string languageCode)
        {
            return IsEnglish(languageCode)
                ? GetEnglishLicenseTermsText(version)
                : GetLicenseTermsText(version);
        }

        /// <summary>
        /// Builds one text with both languages, Polish first. GetLicenseTermsText already ends with
        /// a line break, so the two extra Environment.NewLine values leave two empty lines before
        /// the banner. The pair after the banner leaves one empty line before the English heading.
        /// With a newline of "\r\n", as on Windows: "...Lite.\r\n" + "\r\n\r\n" + banner +
        /// "\r\n\r\n" + "END USER LICENSE TERMS...". The same version goes to both halves, so a
        /// blank version shows the Polish placeholder first and "unspecified" second.
        /// </summary>
        public static string GetBilingualLicenseTermsText(string version)
        {
            // The banner label is English and is written only here, not by either language method,
            // so it appears only in the combined text.
            return GetLicenseTermsText(version)
                + Environment.NewLine + Environment.NewLine
                + "==================== ENGLISH VERSION ===================="
                + Environment.NewLine + Environment.NewLine
                + GetEnglishLicenseTermsText(version);
        }

        /// <summary>
        /// Returns the data processing notice in Polish only. It takes no language or version
        /// argument, so every call produces identical text. Paragraphs are separated by empty
        /// AppendLine calls, as in the license methods, and the result ends with a trailing line
        /// break. The header carries its own effective date and document version, separate from the
        /// license document version.
        /// </summary>
        public static string GetPrivacyPolicyText()
        {
            var text = new StringBuilder();
            text.AppendLine("INFORMACJA O PRZETWARZANIU DANYCH / POLITYKA PRYWATNOŚCI");
            text.AppendLine("AiAssistant Lite");
            // The effective date and notice version are literal and unrelated to the license
            // header or the program version, so they must be changed by hand when the notice is
            // revised. Unlike the license texts, no blank line precedes this line, and the date
            // and version share it, split by a vertical bar.
            text.AppendLine("Data obowiązywania: 20 sierpnia 2026 r. | Wersja 2.0");
            text.AppendLine();
            text.AppendLine("1. Administrator i zakres dokumentu");
            text.AppendLine();
            // The controller identification repeats the provider identity and contact from the
            // license headers, so the copies must be kept in step.
            text.AppendLine("Administratorem danych przetwarzanych dla własnych celów związanych z AiAssistant Lite jest Sample Works Jan Wzorek, NIP 0000000000, ul. Przykładowa 1/1, 00-000 Kraków, e-mail: support@sampleworks.example.");
            text.AppendLine();
            text.AppendLine("Dokument obejmuje Program, backend, konto, licencję, funkcje AI, płatności, aktualizacje, wsparcie i stronę product.example. Pełna aktualna wersja jest publikowana pod adresem https://product.example/privacy-policy.");
            text.AppendLine();
            text.AppendLine("Jeżeli Program jest używany w organizacji, organizacja może być administratorem danych zawartych w służbowej poczcie. Sample Works działa jako podmiot przetwarzający takie dane tylko na podstawie właściwej umowy, a pozostaje administratorem własnych procesów konta, licencji, rozliczeń, bezpieczeństwa i roszczeń.");
            text.AppendLine();
            text.AppendLine("2. Zakres i źródła danych");
            text.AppendLine();
            text.AppendLine("Program może przetwarzać wybraną przez użytkownika treść wiadomości, temat, nadawców, odbiorców, podpisy, cytowaną historię, polecenia i odpowiedź AI. Dane mogą pochodzić od użytkownika, z wybranej poczty, z profilu Outlooka, z opcjonalnego logowania Microsoft, z Paddle oraz z automatycznych logów technicznych.");
            text.AppendLine();
            // This paragraph and the next describe what the server side stores and how codes and
            // tokens are hashed. Nothing in this class checks these statements, so they must be
            // revised along with any change to that behaviour.
            text.AppendLine("Backend może przetwarzać zweryfikowany adres e-mail, identyfikator konta i urządzenia, wersję aplikacji, status licencji i subskrypcji, identyfikatory oraz statusy Paddle, kwotę i walutę transakcji, zagregowane użycie tokenów, historię blokad i bezpieczny audyt administracyjny.");
            text.AppendLine();
            text.AppendLine("Jednorazowy kod i token urządzenia nie są przechowywane w bazie w postaci jawnej. Baza przechowuje HMAC kodu i skrót SHA-256 tokenu. Jawny token jest lokalnie chroniony mechanizmem Windows dla bieżącego użytkownika. Pełne dane karty są podawane bezpośrednio Paddle i nie trafiają do Sample Works.");
            text.AppendLine();
            text.AppendLine("3. Cele i podstawy prawne");
            text.AppendLine();
            // The legal bases are cited as letters of one GDPR article paragraph, using the Polish
            // abbreviation RODO.
            text.AppendLine("Dane są przetwarzane w celu wykonania umowy i wybranych funkcji Programu, uwierzytelnienia, obsługi licencji, subskrypcji, limitów i aktualizacji - art. 6 ust. 1 lit. b RODO; wykonania obowiązków podatkowych i prawnych - lit. c; oraz bezpieczeństwa, diagnostyki, zapobiegania nadużyciom, wsparcia i roszczeń - lit. f. Opcjonalna analityka lub marketing wymagają zgody, gdy stanowi ona właściwą podstawę - lit. a.");
            text.AppendLine();
            text.AppendLine("Automatyczne wyczerpanie limitu lub wygaśnięcie licencji jedynie technicznie wstrzymuje funkcje AI. Trwała blokada konta powinna podlegać weryfikacji przez człowieka.");
            text.AppendLine();
            text.AppendLine("4. Funkcje AI i minimalizacja danych");
            text.AppendLine();
            // This paragraph describes request options and retention of the external model service
            // in plain text only. This class itself sends and stores nothing.
            text.AppendLine("Po wybraniu funkcji AI niezbędna treść i instrukcje są przesyłane przez backend do OpenAI Responses API. Backend używa store=false i nie zapisuje pełnej treści wiadomości, promptów ani odpowiedzi modelu w bazie i logach aplikacyjnych. Obrazy i załączniki nie są obecnie przesyłane przez backend AI.");
            text.AppendLine();
            text.AppendLine("Dane API nie są domyślnie używane przez OpenAI do trenowania modeli, ale standardowe logi przeciwdziałania nadużyciom mogą zawierać treść klienta i być przechowywane do 30 dni, chyba że dla konta obowiązują zatwierdzone bardziej restrykcyjne mechanizmy retencji. store=false nie oznacza automatycznie Zero Data Retention.");
            text.AppendLine();
            text.AppendLine("Użytkownik powinien ograniczyć przekazywaną treść do minimum i usunąć dane zbędne. Nie należy przekazywać danych szczególnych kategorii, danych dzieci, haseł, kluczy, numerów kart, dokumentów tożsamości ani tajemnic zawodowych, chyba że jest to niezbędne, zgodne z prawem i objęte odpowiednimi zabezpieczeniami.");
            text.AppendLine();
            text.AppendLine("5. Odbiorcy danych");
            text.AppendLine();
            // Recipients are listed by service name. Adding or removing a provider means editing
            // this paragraph and, where relevant, the external services list in section 11 of both
            // license texts.
            text.AppendLine("Kluczowymi dostawcami są: OpenAI - API modelu AI; Microsoft - Azure App Service oraz opcjonalnie Entra i Graph; Paddle - Merchant of Record i operator checkoutu; LH.pl - hosting strony i inne zamówione usługi infrastrukturalne; oraz skonfigurowany dostawca SMTP wysyłający kod jednorazowy. Dane mogą otrzymać także niezbędni doradcy, wsparcie i uprawnione organy.");
            text.AppendLine();
            text.AppendLine("Paddle i Sample Works działają co do zasady jako odrębni administratorzy danych kupującego w zakresach określonych warunkami Paddle. Dostawcy przetwarzający dane wyłącznie na polecenie Sample Works powinni być objęci właściwą umową powierzenia.");
            text.AppendLine();
            text.AppendLine("6. Transfer poza EOG");
            text.AppendLine();
            text.AppendLine("OpenAI, Microsoft, Paddle lub ich podwykonawcy mogą przetwarzać dane poza EOG. Wymagany transfer opiera się na mechanizmach z art. 44-49 RODO, w szczególności decyzji o odpowiednim stopniu ochrony albo standardowych klauzulach umownych wraz z potrzebnymi dodatkowymi zabezpieczeniami.");
            text.AppendLine();
            text.AppendLine("7. Przechowywanie");
            text.AppendLine();
            // The code lifetime and device token lifetime are written as defaults. The text is
            // static and will not follow a changed configuration.
            text.AppendLine("Jednorazowy kod jest ważny domyślnie 10 minut, a token urządzenia maksymalnie przez okres konfiguracji, domyślnie 180 dni. Rekordy bezpieczeństwa pozostają tylko przez okres potrzebny do przeciwdziałania nadużyciom i udokumentowania uwierzytelnienia.");
            text.AppendLine();
            text.AppendLine("Dane konta, licencji, rozliczeń, zagregowanego użycia i audytu są przechowywane przez czas świadczenia usługi, a następnie przez okres wymagany dla rozliczeń, obowiązków prawnych, bezpieczeństwa, reklamacji i roszczeń. Dane zbędne są usuwane lub anonimizowane. Retencję treści po stronie OpenAI opisuje pkt 4.");
            text.AppendLine();
            text.AppendLine("Lokalne pliki i logi aktualizatora pozostają w profilu użytkownika do usunięcia, zastąpienia przez kolejną operację lub usunięcia aplikacji, zależnie od rodzaju pliku.");
            text.AppendLine();
            text.AppendLine("8. Bezpieczeństwo i incydenty");
            text.AppendLine();
            text.AppendLine("Sample Works stosuje środki odpowiednie do ryzyka, w tym HTTPS, minimalizację danych, oddzielenie sekretów od klienta, skróty tokenów i kodów, ograniczenia dostępu, logowanie bez pełnej treści wiadomości i weryfikację podpisów webhooków Paddle. Żaden system ani transmisja internetowa nie zapewnia jednak bezpieczeństwa absolutnego.");
            text.AppendLine();
            // The notification deadline and the authority named here are literal text and must be
            // updated by hand if the rules change.
            text.AppendLine("W razie naruszenia, także u dostawcy, Sample Works oceni ryzyko, udokumentuje zdarzenie i ograniczy skutki. Jeżeli wymagają tego przepisy, powiadomi Prezesa UODO bez zbędnej zwłoki, w miarę możliwości do 72 godzin od stwierdzenia naruszenia, oraz osoby narażone na wysokie ryzyko.");
            text.AppendLine();
            text.AppendLine("Incydent u OpenAI, Microsoft, Paddle, LH.pl lub innego dostawcy nie powoduje automatycznie odpowiedzialności Sample Works ani automatycznie z niej nie zwalnia. Odpowiedzialność zależy od rzeczywistej roli, własnych obowiązków, wpływu na zdarzenie, winy, związku przyczynowego, umów i bezwzględnie obowiązującego prawa. Sample Works odpowiada za własny należyty wybór i konfigurację dostawców oraz prawidłową reakcję na znane naruszenie.");
            text.AppendLine();
            text.AppendLine("9. Prawa osób");
            text.AppendLine();
            // The support contact is repeated again here, so a change to it must reach every copy
            // in this class.
            text.AppendLine("Osobie mogą przysługiwać prawa dostępu, kopii, sprostowania, usunięcia, ograniczenia, przenoszenia, sprzeciwu, cofnięcia zgody i informacji o zabezpieczeniach transferu oraz prawo skargi do Prezesa Urzędu Ochrony Danych Osobowych. Żądania należy wysyłać na support@sampleworks.example.");
            text.AppendLine();
            text.AppendLine("Jeżeli administratorem treści służbowej poczty jest organizacja użytkownika, żądanie dotyczące tej treści należy w pierwszej kolejności skierować do organizacji.");
            text.AppendLine();
            text.AppendLine("10. Dobrowolność i zmiany");
            text.AppendLine();
            text.AppendLine("Korzystanie z funkcji AI jest dobrowolne. Bez przekazania treści konkretna operacja AI nie może zostać wykonana. Dane konta, uwierzytelnienia i rozliczeń są konieczne do korzystania z odpowiednich chronionych lub płatnych funkcji.");
            text.AppendLine();
            // This is the final paragraph. Its trailing AppendLine gives the notice a closing line
            // break, like the license texts.
            text.AppendLine("Dokument może być aktualizowany wraz ze zmianą funkcji, dostawców lub prawa. Istotna zmiana będzie komunikowana w odpowiedni sposób, gdy wymaga tego prawo. Polityka nie wyłącza praw z RODO ani innych bezwzględnie obowiązujących przepisów.");
            return text.ToString();
        }

        /// <summary>
        /// Maps an absent version to the Polish placeholder used in the Polish header.
        /// string.IsNullOrWhiteSpace treats null, "" and whitespace-only strings such as "  \t" as
        /// absent. Any other value is returned exactly as given, without trimming, so " 2.1 " keeps
        /// its spaces in the output.
        /// </summary>
        private static string GetVersionText(string version)
        {
            return string.IsNullOrWhiteSpace(version) ? "nieokreślona" : version;
        }

        /// <summary>
        /// English counterpart of GetVersionText with the same rule: null, empty or whitespace-only
        /// becomes "unspecified", and anything else passes through untouched.
        /// </summary>
        private static string GetEnglishVersionText(string version)
        {
            return string.IsNullOrWhiteSpace(version) ? "unspecified" : version;
        }

        /// <summary>
        /// Decides whether a language code selects English. The check is an exact, case-insensitive
        /// ordinal comparison against "en", "en-US" and "en-GB"; under that comparison "EN" accepts
        /// the same inputs as "en". So "En-us" matches, while "en-AU", "en_US", "english" or " en"
        /// with a leading space do not. string.Equals returns false for a null argument, so null
        /// yields false and callers fall back to the Polish text.
        /// </summary>
        private static bool IsEnglish(string languageCode)
        {
            // OrdinalIgnoreCase compares characters without culture rules, so the result does not
            // change with the machine's current culture.
            return string.Equals(languageCode, "EN", StringComparison.OrdinalIgnoreCase)
                || string.Equals(languageCode, "en", StringComparison.OrdinalIgnoreCase)
                || string.Equals(languageCode, "en-US", StringComparison.OrdinalIgnoreCase)
                || string.Equals(languageCode, "en-GB", StringComparison.OrdinalIgnoreCase);
        }
    }
}
