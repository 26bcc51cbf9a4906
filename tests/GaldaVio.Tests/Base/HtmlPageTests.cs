using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using GaldaVio.Base;
using GaldaVio.Base.SkinLinks;
using GaldaVio.Constants;
using Xunit;

namespace GaldaVioTests
{
    /// <summary>
    /// The HTML results pages are written through GaldaVio.Base's page writer: a page
    /// subclass gives its title, meta tags, skin links, menu and content, and Render writes the
    /// whole HTML5 page.
    /// </summary>
    public class HtmlPageTests
    {
        /// <summary>
        /// LogException rethrows, so an error logged while rendering fails the test instead of
        /// being swallowed.
        /// </summary>
        private class TestApplication : GaldaVio.Base.Application
        {
            public override string Name { get { return "SiTiming"; } }
            protected override void LogException(Exception e, bool vocal) { throw e; }
        }

        private class Link : IHtmlLinkTo
        {
            public string Name { get; set; }
            public string URL { get; set; }
            public bool Export { get; set; }
        }

        private class TestPage : HTMLFileBaseWithOnlineResultsMetaTags
        {
            public TestPage() : base(new TestApplication()) { }

            /// <summary>
            /// In the title tag the parts are joined with " - ", while the h1 shows only the first
            /// part. Both are escaped.
            /// </summary>
            protected override HtmlPageTitle GetTitle() { return new HtmlPageTitle("Spring <Cup>", "Sunday 5 May 2024", "Provisional Results"); }

            protected override Dictionary<OnlineResultsMetaTag, string> GetMetaTags()
            {
                // The meta name is the key after a lower-case prefix and a colon, so the test
                // matches any such prefix.
                return new Dictionary<OnlineResultsMetaTag, string> { { OnlineResultsMetaTag.EventDate, "2024-05-05" } };
            }

            protected override SkinLink[] GetSkinLinks()
            {
                // The "&" in the URL must come out as "&amp;" in the href.
                return new SkinLink[] { new SkinLink { Text = "Club site", Url = "https://club.example/?a=1&b=2" } };
            }

            /// <summary>
            /// Links with Export false are left out of the menu altogether.
            /// </summary>
            protected override IHtmlLinkTo[] GetMenuLinks()
            {
                return new IHtmlLinkTo[] {
                    new Link { Name = "Leg Times", URL = "results_legtimes.html", Export = true },
                    new Link { Name = "Not exported", URL = "hidden.html", Export = false } };
            }

            protected override void CssAndJavascript(HTML5 html, bool addWhiteSpace)
            {
                AddCss(html, "skin.css");
                // Script content is written as it stands, because escaping it would break the
                // JavaScript.
                html.AddElement("script", "if (a < b && c) { go(\"x\"); }", new HTML5.Attribute("type", "text/javascript"));
            }

            protected override void MainContent(HTML5 html)
            {
                using (html.OpenElement("select", new HTML5.Attribute("class", "form-field")))
                {
                    // Set on the open element: replaces the class given when it was opened.
                    html.AddAttribute("class", "form-field-noresize");
                    html.AddElement("option", "Men & <Boys>", new HTML5.Attribute("value", "0"));
                }
                // "input" is a void element, so it gets no end tag even though it is opened with
                // using.
                using (html.OpenElement("input"))
                {
                    html.AddAttribute("type", "checkbox");
                }
                HTML5Table.Cell spanning = new HTML5Table.Cell("Pos");
                // A cell spanning two columns takes the place of the next cell, so the null cell
                // writes no th.
                spanning.Colspan = 2;
                HTML5Table.Cell link = new HTML5Table.Cell("<a href=\"x.html\">Name</a>");
                // This text is already HTML and is written without escaping.
                link.ContentNotToBeEncoded = true;
                HTML5Table table = new HTML5Table(3);
                table.AddTitle(new HTML5Table.Row(table, true, null, spanning, new HTML5Table.Cell(null), link));
                table.Render(html, "results-table0", "data");
                html.AddElement("p", "Bob <script>alert(1)</script> & \"Co\"");
            }

            /// <summary>
            /// The export time is fixed so the "Exported" footer text can be matched exactly.
            /// </summary>
            protected override DateTime? GetTimeExported() { return new DateTime(2024, 5, 6, 7, 8, 9); }
        }

        private static string Render(bool addWhiteSpace)
        {
            using (StringWriter writer = new StringWriter())
            {
                new TestPage().Render(writer, addWhiteSpace);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Both layouts must give the same markup; only the white space between tags may differ.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void APageIsWrittenAsValidHtml5WithItsPartsEscaped(bool addWhiteSpace)
        {
            string page = Render(addWhiteSpace);

            Assert.StartsWith("<!DOCTYPE html>", page);
            Assert.Contains("<title>Spring &lt;Cup&gt; - Sunday 5 May 2024 - Provisional Results</title>", page);
            Assert.Matches(new Regex("<meta name=\"[a-z]+:EventDate\" content=\"2024-05-05\">"), page);
            Assert.Contains("<link rel=\"stylesheet\" type=\"text/css\" href=\"skin.css\">", page);
            Assert.Contains("<a href=\"https://club.example/?a=1&amp;b=2\">Club site</a>", page);
            Assert.Contains("<a href=\"results_legtimes.html\">Leg Times</a>", page);
            Assert.DoesNotContain("hidden.html", page);
            Assert.Contains("<h1 id=\"first-title\">Spring &lt;Cup&gt;</h1>", page);
            Assert.Contains("Exported 6 May 2024 07:08:09", page);
            Assert.Contains("Timing and results by SiTiming", page);

            // Text is escaped; a script's content and content already HTML are not.
            Assert.Contains("Bob &lt;script&gt;alert(1)&lt;/script&gt; &amp; &quot;Co&quot;", page);
            Assert.DoesNotContain("<script>alert", page);
            Assert.Contains("if (a < b && c) { go(\"x\"); }</script>", page);
            Assert.Contains("<option value=\"0\">Men &amp; &lt;Boys&gt;</option>", page);
            Assert.Contains("<select class=\"form-field-noresize\">", page);
            Assert.Contains("<input type=\"checkbox\">", page);
            Assert.DoesNotContain("</input>", page);
            // The spanning cell covers the place holder after it.
            Assert.Matches(new Regex("<table id=\"results-table0\" class=\"data\">\\s*<thead>\\s*<tr>\\s*<th colspan=\"2\">Pos</th>\\s*<th><a href=\"x.html\">Name</a></th>\\s*</tr>"), page);

            // Every element opened is closed, in order (void elements have no end tag).
            Stack<string> open = new Stack<string>();
            // Script bodies are emptied first so that "<" or tags inside JavaScript are not taken
            // for markup.
            string withoutScripts = Regex.Replace(page, "<script([^>]*)>.*?</script>", "<script$1></script>", RegexOptions.Singleline);
            foreach (Match tag in Regex.Matches(withoutScripts, "<(/?)([a-zA-Z0-9]+)[^>]*>"))
            {
                string name = tag.Groups[2].Value.ToLowerInvariant();
                // A closing tag must match the element opened most recently. Void elements are
                // never pushed, so they need no end tag.
                if (tag.Groups[1].Value == "/")
                    Assert.Equal(name, open.Pop());
                else if (Array.IndexOf(new[] { "meta", "link", "input", "br", "img" }, name) < 0)
                    open.Push(name);
            }
            Assert.Empty(open);
            Assert.Matches(new Regex("^<!DOCTYPE html>\\s*<html lang=\"en\">\\s*<head>.*</head>\\s*<body>.*</body>\\s*</html>\\s*$", RegexOptions.Singleline), page);
        }

        [Fact]
        public void SkinLinksStoredAsXmlAreReadThroughTheirSchema()
        {
            string xml = "<SkinLinks><SkinLink Text=\"Club site\" Url=\"https://club.example/\" /></SkinLinks>";
            // Schema errors are collected in Errors rather than thrown.
            XmlSerialisationHelper.DeserialisedWithErrors<SkinLinks> read = XmlSerialisationHelper.DeserialiseWithErrors<SkinLinks>(xml, "SkinLinks.xsd");
            Assert.Empty(read.Errors);
            Assert.Equal("https://club.example/", read.Config.SkinLink[0].Url);

            // A link without its address breaks the schema.
            Assert.NotEmpty(XmlSerialisationHelper.DeserialiseWithErrors<SkinLinks>("<SkinLinks><SkinLink Text=\"x\" /></SkinLinks>", "SkinLinks.xsd").Errors);
        }

        [Fact]
        public void TheSkinsZipFileHoldsTheFilesThePagesLoad()
        {
            string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "skins.zip");
            try
            {
                // The second argument allows an existing file to be overwritten.
                HTMLFileBase.SkinZipFile.Create(fileName, true);
                using (ZipArchive zip = ZipFile.OpenRead(fileName))
                {
                    Assert.NotNull(zip.GetEntry("standard.css"));
                    Assert.NotNull(zip.GetEntry("flags.css"));
                    using (StreamReader reader = new StreamReader(zip.GetEntry("results.js").Open()))
                    {
                        string script = reader.ReadToEnd();
                        // The pages call these functions by name, so renaming or removing any of
                        // them in results.js breaks the pages.
                        foreach (string function in new[] { "changeTable", "showAllTables", "showHideDetail", "sortTable", "search", "addSearch", "removeSearch", "sessionStorageRowSelected", "showRowSelected" })
                            Assert.Contains("function " + function + "(", script);
                    }
                }
                // Without overwrite an existing file is kept.
                Assert.Throws<IOException>(() => HTMLFileBase.SkinZipFile.Create(fileName, false));
            }
            finally
            {
                File.Delete(fileName);
            }
        }
    }
}
