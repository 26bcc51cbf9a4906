using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using GaldaVio.Constants;

namespace GaldaVio.Base
{
    /// <summary>
    /// An HTML5 results page: the head (title, meta tags, style sheets and scripts), a header with
    /// the skin's links and the page titles, the menu of links to the other pages, the page's own
    /// content, and a footer with the licensee, the program and the time of export. Subclasses
    /// give the parts; Render writes the whole page.
    /// </summary>
    public abstract class HTMLFileBase
    {
        /// <summary>
        /// Resources whose names start with this prefix go into the zip without it, so
        /// "Skin/flags.css" becomes "flags.css".
        /// </summary>
        private const string SkinResourcePrefix = "Skin/";

        private Application application;

        protected HTMLFileBase(Application application)
        {
            this.application = application;
        }

        /// <summary>
        /// A date as the pages show it, for example "Sunday 5 March 2023".
        /// </summary>
        public static string DateFormatHtml(Date date)
        {
            return date.ToString("dddd d MMMM yyyy");
        }

        /// <summary>
        /// The standard skin files (style sheets and script) that the pages load from the skin
        /// location, so that they can be hosted elsewhere.
        /// </summary>
        public static class SkinZipFile
        {
            public static void Create(string fileName, bool overwrite)
            {
                Assembly assembly = typeof(HTMLFileBase).Assembly;
                // Without overwrite, CreateNew throws if the file already exists.
                using (FileStream file = new FileStream(fileName, overwrite ? FileMode.Create : FileMode.CreateNew))
                using (ZipArchive zip = new ZipArchive(file, ZipArchiveMode.Create))
                {
                    foreach (string resourceName in assembly.GetManifestResourceNames())
                    {
                        // Ordinal, so the prefix must match in case as well.
                        if (resourceName.StartsWith(SkinResourcePrefix, StringComparison.Ordinal))
                        {
                            ZipArchiveEntry entry = zip.CreateEntry(resourceName.Substring(SkinResourcePrefix.Length));
                            using (Stream resource = assembly.GetManifestResourceStream(resourceName))
                            using (Stream entryStream = entry.Open())
                            {
                                resource.CopyTo(entryStream);
                            }
                        }
                    }
                }
            }
        }

        protected abstract HtmlPageTitle GetTitle();

        protected abstract SkinLinks.SkinLink[] GetSkinLinks();

        protected abstract IHtmlLinkTo[] GetMenuLinks();

        protected abstract void MainContent(HTML5 html);

        /// <summary>Adds the page's style sheets and scripts to the head.</summary>
        protected virtual void CssAndJavascript(HTML5 html, bool addWhiteSpace)
        {
        }

        /// <summary>Adds meta tags of the page's own to the head.</summary>
        protected virtual void AddMetaTags(HTML5 html)
        {
        }

        /// <summary>When given, the footer says when the page was exported.</summary>
        protected virtual DateTime? GetTimeExported()
        {
            return null;
        }

        protected virtual string GetLicenseeText()
        {
            return null;
        }

        /// <summary>Asks search engines not to index the page or follow its links.</summary>
        protected virtual bool StopSearchEngines
        {
            get { return false; }
        }

        protected void AddCss(HTML5 html, string url)
        {
            html.AddElement("link", new HTML5.Attribute("rel", "stylesheet"), new HTML5.Attribute("type", "text/css"), new HTML5.Attribute("href", url));
        }

        protected void AddJavascript(HTML5 html, string url)
        {
            html.AddElement("script", new HTML5.Attribute("type", "text/javascript"), new HTML5.Attribute("src", url));
        }

        public void Render(TextWriter textWriter, bool addWhiteSpace)
        {
            HTML5 html = new HTML5();
            // The title is asked for once and serves both the title element and the headings.
            HtmlPageTitle title = GetTitle();
            using (html.OpenElement("html", new HTML5.Attribute("lang", "en")))
            {
                using (html.OpenElement("head"))
                {
                    // The charset comes first in the head, as HTML requires the encoding
                    // declaration early in the document.
                    html.AddElement("meta", new HTML5.Attribute("charset", "utf-8"));
                    html.AddElement("meta", new HTML5.Attribute("name", "viewport"), new HTML5.Attribute("content", "width=device-width, initial-scale=1"));
                    if (StopSearchEngines)
                    {
                        html.AddElement("meta", new HTML5.Attribute("name", "robots"), new HTML5.Attribute("content", "noindex, nofollow"));
                    }
                    AddMetaTags(html);
                    // Empty title lines are left out: "Results", "" and "Day 1" give "Results -
                    // Day 1". A null title gives an empty title element.
                    html.AddElement("title", title == null ? null : string.Join(" - ", Array.FindAll(new string[] { title.FirstTitle, title.SecondTitle, title.ThirdTitle }, delegate (string line) { return !string.IsNullOrEmpty(line); })));
                    // The page's style sheets and scripts follow all meta tags.
                    CssAndJavascript(html, addWhiteSpace);
                }
                using (html.OpenElement("body"))
                {
                    using (html.OpenElement("div", new HTML5.Attribute("id", "page")))
                    {
                        using (html.OpenElement("header", new HTML5.Attribute("id", "header")))
                        {
                            SkinLinks.SkinLink[] skinLinks = GetSkinLinks();
                            if (skinLinks != null && skinLinks.Length > 0)
                            {
                                AddLinkList(html, "skin-links", skinLinks, delegate (SkinLinks.SkinLink link) { return link.Text; }, delegate (SkinLinks.SkinLink link) { return link.Url; });
                            }
                            if (title != null)
                            {
                                using (html.OpenElement("div", new HTML5.Attribute("id", "titles")))
                                {
                                    // The h1 is always written, even when FirstTitle is empty; the
                                    // second and third titles only when not empty.
                                    html.AddElement("h1", title.FirstTitle, new HTML5.Attribute("id", "first-title"));
                                    if (!string.IsNullOrEmpty(title.SecondTitle))
                                    {
                                        html.AddElement("h2", title.SecondTitle, new HTML5.Attribute("id", "second-title"));
                                    }
                                    if (!string.IsNullOrEmpty(title.ThirdTitle))
                                    {
                                        html.AddElement("h2", title.ThirdTitle, new HTML5.Attribute("id", "third-title"));
                                    }
                                }
                            }
                        }
                        // A null menu counts as empty. Only links marked Export are shown, and
                        // with none the menu nav is left out.
                        IHtmlLinkTo[] menuLinks = Array.FindAll(GetMenuLinks() ?? new IHtmlLinkTo[0], delegate (IHtmlLinkTo link) { return link.Export; });
                        if (menuLinks.Length > 0)
                        {
                            AddLinkList(html, "menu", menuLinks, delegate (IHtmlLinkTo link) { return link.Name; }, delegate (IHtmlLinkTo link) { return link.URL; });
                        }
                        using (html.OpenElement("main", new HTML5.Attribute("id", "content")))
                        {
                            MainContent(html);
                        }
                        using (html.OpenElement("footer", new HTML5.Attribute("id", "footer")))
                        {
                            string licensee = GetLicenseeText();
                            if (!string.IsNullOrEmpty(licensee))
                            {
                                html.AddElement("p", licensee, new HTML5.Attribute("id", "licensee"));
                            }
                            // This line is always written, with or without a licensee.
                            html.AddElement("p", "Timing and results by " + application.Name, new HTML5.Attribute("id", "produced-by"));
                            DateTime? timeExported = GetTimeExported();
                            if (timeExported != null)
                            {
                                // A fixed pattern with a 24-hour clock; the month name follows the
                                // current culture.
                                html.AddElement("p", "Exported " + timeExported.Value.ToString("d MMMM yyyy HH:mm:ss"), new HTML5.Attribute("id", "time-exported"));
                            }
                        }
                    }
                }
            }
            // The whole page is built first and written only here, so nothing reaches the writer
            // while a part is still being built.
            html.Render(textWriter, true, addWhiteSpace);
        }

        /// <summary>
        /// One list item per link, in array order. Text and address come from the delegates so that
        /// one method serves both kinds of link.
        /// </summary>
        private static void AddLinkList<T>(HTML5 html, string id, T[] links, Func<T, string> text, Func<T, string> url)
        {
            using (html.OpenElement("nav", new HTML5.Attribute("id", id)))
            {
                using (html.OpenElement("ul"))
                {
                    foreach (T link in links)
                    {
                        using (html.OpenElement("li"))
                        {
                            html.AddElement("a", text(link), new HTML5.Attribute("href", url(link)));
                        }
                    }
                }
            }
        }
    }
}
