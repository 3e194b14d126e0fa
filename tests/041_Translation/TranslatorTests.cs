/*
 * Tests string lookup through a Translator fed by XML tables, one shipped with the repository and
 * small ones written to a temporary folder. The tests cover what a missing key returns in each
 * mode and how a culture change switches the table in use.
 */
using System;
using System.Globalization;
using System.IO;
using WELTETIX.Translation;
using Xunit;

namespace Tests.Translation
{
    public class TranslatorTests
    {
        static string RepoFile(string relative)
        {
            // Walks up from the test binary's folder until some parent contains the relative path;
            // if none does, FileNotFoundException is thrown.
            for (var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, relative)))
                    return Path.Combine(d.FullName, relative);
            throw new FileNotFoundException(relative);
        }

        static Translator WithTable(string xml, string culture)
        {
            // Each table goes into a new folder; the provider receives the folder and the file
            // name without .xml.
            string dir = Path.Combine(Path.GetTempPath(), "tr-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Table.xml"), xml);
            var t = new Translator { CurrentCulture = new CultureInfo(culture) };
            t.Add(new XmlTranslatorProvider(dir, "Table"), true);
            return t;
        }

        [Fact]
        public void FindsAKeyOfTheShippedWebUpdaterTable()
        {
            string file = RepoFile("037_WebUpdater/src/WebUpdater/WebUpdater/WebUpdaterStringTable.xml");
            var t = new Translator { CurrentCulture = new CultureInfo("en-US") };
            t.Add(new XmlTranslatorProvider(Path.GetDirectoryName(file), "WebUpdaterStringTable"), true);
            Assert.Equal("Web Update", t.Localize("WIZARD_TITLE"));
            Assert.Equal("&Download", t.Localize("btnDownload.Text", LocalizeFailedMode.ReturnNull));
        }

        [Theory]
        [InlineData(LocalizeFailedMode.ReturnKey, "Settings.Page.Missing")]
        [InlineData(LocalizeFailedMode.ReturnNull, null)]
        [InlineData(LocalizeFailedMode.ReturnNameOnly, "Missing")]
        public void AMissingKeyFollowsTheMode(LocalizeFailedMode mode, string expected)
        {
            // The table holds one English key, so the key asked for below is never found.
            var t = WithTable("<Translation><Language Culture='en'><String Key='A'>a</String></Language></Translation>", "en");
            // ReturnKey gives the whole key, ReturnNull gives null, and ReturnNameOnly gives the
            // part after the last dot.
            Assert.Equal(expected, t.Localize("Settings.Page.Missing", mode));
            // The mode set on the translator becomes the default for calls that pass no mode, with
            // the same results.
            t.LocalizeFailedMode = mode;
            Assert.Equal(expected, t.Localize("Settings.Page.Missing"));
        }

        [Fact]
        public void ACultureChangeIsAnnouncedAndSwitchesTheTable()
        {
            var t = WithTable("<Translation><Language Culture='en'><String Key='Yes'>Yes</String><String Key='No'>No</String></Language>"
                + "<Language Culture='de'><String Key='Yes'>Ja</String></Language></Translation>", "en");
            CultureInfo announced = null;
            // Subscribed before the change so that the announcement is caught.
            t.CultureChanged += c => announced = c;

            // de-AT has no table of its own, so lookups use the de language.
            t.CurrentCulture = new CultureInfo("de-AT");

            Assert.Equal("de-AT", announced.Name);
            Assert.Equal("Ja", t.Localize("Yes"));
            Assert.Equal("No", t.Localize("No")); // not in German: the table's first language
            // Supported cultures come in the order of the table's Language elements.
            Assert.Equal(new[] { "en", "de" }, Array.ConvertAll(t.Cultures(GetCulturesMode.SupportedTranslations), c => c.Name));
        }
    }
}
