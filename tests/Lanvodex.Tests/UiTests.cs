/*
 * Tests of what the Content Editor renders for queue state (ribbon, gutter and translation
 * warning), plus the profile URL validator and the language icon image option. The constructor
 * inserts two queue rows for Building the Site: fr-FR Pulled at 100% and de-DE Waiting at 0%. It
 * tags both with a fresh mark in FileUri, and Dispose deletes every row with that mark, including
 * rows a test adds. Part cuts one named block out of an editor page.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Lanvodex.Connector.Validators;
using Sitecore.Data.Validators;
using Xunit;

namespace Lanvodex.Tests
{
    /// <summary>What editors show for Building-the-Site, queued by rows put in the queue file, and for Test, never queued.</summary>
    public class UiTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own mark and its own
        /// rows.
        /// </summary>
        private readonly string mark = Guid.NewGuid().ToString("N");

        public UiTests()
        {
            var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
            Site.Sql("INSERT INTO TranslationQueue (ItemId, Path, FileUri, SourceLanguage, SourceDatabase, TargetLanguage, Status, PercentComplete, SubmittedBy, Created) VALUES "
                + $"('{Shell.Bts}', '/x', '{this.mark}', 'en', 'master', 'fr-FR', 'Pulled', 100, 'tools', '{now}'), ('{Shell.Bts}', '/x', '{this.mark}', 'en', 'master', 'de-DE', 'Waiting', 0, 'tools', '{now}')");
        }

        public void Dispose() => Site.Sql("DELETE FROM TranslationQueue WHERE FileUri='" + this.mark + "'");

        /// <summary>
        /// Takes the div with the given class up to the first &lt;/div&gt; that is followed by a
        /// gutter, ribbon or field div, so inner &lt;/div&gt; tags do not end the match early. It
        /// gives an empty string when no such block follows.
        /// </summary>
        private static string Part(string page, string name) => Regex.Match(page, "<div class=\"" + name + "\">.*?</div>(?=<div class=\"(gutter|ribbon|field))", RegexOptions.Singleline).Value;

        [Fact]
        public void RibbonPanelsShowARowPerLocaleOrTheProfileHint()
        {
            var ribbon = Part(Shell.Page(Shell.Bts), "ribbon");
            foreach (var text in new[] { "lanvodex:send()", "lanvodex:cancel()", "flag_france.png", "German&nbsp;(Germany)", "lanvodex:download(language=fr-FR)", "lanvodex:lock(language=de-DE)", "lanvodex:preview(language=fr-FR)", ">100%<", ">0%<" })
            {
                Assert.Contains(text, ribbon);
            }

            // This item's page must show the hint to create a profile instead of locale rows.
            Assert.Contains("Create a settings profile for item translating.", Shell.Page("{16C1BAFC-0879-49BA-9E65-95DDC62AB312}"));
            // The Experience Editor ribbon must render the same per-locale download command.
            var experience = Site.Get("/sitecore/client/Applications/ExperienceEditor/Ribbon.aspx?itemId=" + Uri.EscapeDataString(Shell.Bts) + "&la=en");
            Assert.Contains("<div class=\"sc-chunk\"", experience);
            Assert.Contains("lanvodex:download(language=fr-FR)", experience);
        }

        [Fact]
        public void GutterShowsThePencilWithEachQueuedLanguage()
        {
            var gutter = Part(Shell.Page(Shell.Bts), "gutter");
            Assert.Contains("src=\"/~/icon/people/16x16/pencil.png\"", gutter);
            Assert.Contains("fr-FR Pulled (100%)", gutter);
            Assert.Contains("de-DE Waiting (0%)", gutter);
            // The test item has no rows, so its gutter block is empty.
            Assert.Equal("<div class=\"gutter\"></div>", Part(Shell.Page(Shell.TestItem), "gutter"));
        }

        [Fact]
        public void WarningShowsARowPerLocaleOnTheSourceVersion()
        {
            var warning = Regex.Match(Shell.Page(Shell.Bts), "<div class=\"warning\">.*?</table>", RegexOptions.Singleline).Value;
            foreach (var text in new[] { "<b>Translation Status</b>", "French&nbsp;(France)", "title=\"Item is translated\"", "German&nbsp;(Germany)", "title=\"Item is waiting for translation\"" })
            {
                Assert.Contains(text, warning);
            }

            Assert.DoesNotContain("class=\"warning\"", Shell.Page(Shell.TestItem));
            // A media row (MediaContent 1) is enough to show the warning. It carries the mark, so
            // Dispose removes it.
            Site.Sql($"INSERT INTO TranslationQueue (ItemId, Path, FileUri, SourceLanguage, SourceDatabase, TargetLanguage, Status, MediaContent, SubmittedBy) VALUES ('{Shell.TestItem}', '/x', '{this.mark}', 'en', 'master', 'fr-FR', 'Waiting', 1, 'tools')");
            Assert.Contains("<b>Translation Status</b>", Shell.Page(Shell.TestItem));
        }

        [Fact]
        public void ProfileUrlFieldsTakeOnlyHttpOrHttps()
        {
            var domain = Shell.Field(Shell.Page(Shell.Sample), "Callback Domain");
            Assert.Contains("alert: Url Validator: the field \"Callback Domain\" has an invalid value. The item was not saved.", Shell.Run(Shell.Sample, "item:save", "en", "Callback Domain", "ftp://localhost"));
            // The rejected save leaves the stored value unchanged, and saving that value back
            // returns an empty reply.
            Assert.Equal(domain, Shell.Field(Shell.Page(Shell.Sample), "Callback Domain"));
            Assert.Equal(string.Empty, Shell.Run(Shell.Sample, "item:save", "en", "Callback Domain", domain));
            Assert.Equal(ValidatorResult.Valid, new UrlValidator().Evaluate(string.Empty));
        }

        [Fact]
        public void LanguageIconOptionAnswersTheIconAsPngGreyedWhenDisabled()
        {
            const string Media = "/~/media/Images/Social/Connector/Facebook.ashx";
            // Downloads the URL, checks the PNG content type and decodes the bytes into a Bitmap.
            Func<string, Bitmap> get = url =>
            {
                using (var client = new WebClient())
                {
                    var bytes = client.DownloadData(Site.Url + url);
                    Assert.Equal("image/png", client.ResponseHeaders["Content-Type"]);
                    return new Bitmap(new MemoryStream(bytes));
                }
            };
            // Without languageIcon the media item itself comes back, 4 pixels wide.
            Assert.Equal(4, get(Media).Width);
            // Pixel (8, 8) lies in the 16x16 flag. The enabled icon must be coloured (R differs
            // from G), and the disabled one must have R, G and B equal, with the enabled pixel's
            // alpha.
            var icon = get(Media + "?languageIcon=Flags/16x16/flag_france.png").GetPixel(8, 8);
            var grey = get(Media + "?languageIcon=Flags/16x16/flag_france.png&disabled=1").GetPixel(8, 8);
            Assert.NotEqual(icon.R, icon.G);
            Assert.Equal(Color.FromArgb(icon.A, grey.R, grey.R, grey.R), grey);
        }
    }
}
