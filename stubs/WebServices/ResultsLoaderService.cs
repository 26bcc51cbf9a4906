// A stand-in for the online services: the online results loader (resultsloader.service under the admin base URL).
// A club's results site is the folder resultsloader/<home>/<year>/<folder>/ of the state, where <home> is the club
// or, for a club-permissioned licence, the club home folder chosen; resultsloader/<club>/clubs.txt lists the other
// home folders a club may load to (one a line). Commands (query "command"): ListClubs, ListFolders (four lines a
// folder: name, its address, the title and the meta tags of its index.html as Tag=value;...), UploadFile (keeps the
// posted file in the folder), DeleteFolder, and CreateHoldingPage (makes the folder when new and writes its index.html
// holding page from the titles, message, date and hide flag sent). The sites are served back read-only under
// /results/<home>/<year>/<folder>/, the address the listing gives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace WebServices
{
    public class ResultsLoaderService : ClubService
    {
        private const string SitePath = "/results/";

        protected override string FileName
        {
            get { return "resultsloader.service"; }
        }

        public override bool Answers(HttpListenerRequest request)
        {
            return base.Answers(request) || (request.HttpMethod == "GET" && request.Url.AbsolutePath.StartsWith(SitePath));
        }

        public override void Answer(HttpListenerContext context, State state)
        {
            if (!base.Answers(context.Request)) ServeSite(context, state);
            else base.Answer(context, state);
        }

        protected override void Answer(HttpListenerContext context, State state, string club)
        {
            HttpListenerRequest request = context.Request;
            string command = request.QueryString["command"];
            string home = Checked(request.QueryString["clubhomefolder"] ?? club, "club home folder");
            string[] others = Lines(state.Read("resultsloader", Checked(club, "club"), "clubs.txt") ?? "").ToArray();
            if (command == "ListClubs")
            {
                Http.Reply(context, 200, "text/plain", string.Join("\r\n", new[] { club }.Concat(others).Distinct()));
                return;
            }
            if (home != club && !others.Contains(home))
            {
                Http.Reply(context, 403, "text/plain", "Club '" + club + "' may not load results to '" + home + "'.");
                return;
            }
            string year = Checked(request.QueryString["year"], "year");
            string yearFolder = Path.GetDirectoryName(state.PathOf("resultsloader", home, year, "index.html"));
            switch (command)
            {
                case "ListFolders":
                    StringBuilder listing = new StringBuilder();
                    foreach (string folder in Directory.GetDirectories(yearFolder).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        string name = Path.GetFileName(folder);
                        string index = Path.Combine(folder, "index.html");
                        string html = File.Exists(index) ? File.ReadAllText(index) : "";
                        listing.Append(name + "\r\n");
                        listing.Append(SiteUrl(request, home, year, name) + "\r\n");
                        listing.Append(Title(html) + "\r\n");
                        listing.Append(MetaTags(html) + "\r\n");
                    }
                    Http.Reply(context, 200, "text/plain", listing.ToString());
                    return;
                case "UploadFile":
                    string uploadFolder = Path.Combine(yearFolder, Checked(request.QueryString["folder"], "folder"));
                    if (!Directory.Exists(uploadFolder))
                    {
                        Http.Reply(context, 404, "text/plain", "There is no folder '" + request.QueryString["folder"] + "' in " + year + ".");
                        return;
                    }
                    File.WriteAllBytes(Path.Combine(uploadFolder, Checked(request.QueryString["filename"], "file name")), Http.Body(request));
                    Http.Reply(context, 200, "text/plain", "");
                    return;
                case "DeleteFolder":
                    string deleteFolder = Path.Combine(yearFolder, Checked(request.QueryString["folder"], "folder"));
                    if (!Directory.Exists(deleteFolder))
                    {
                        Http.Reply(context, 404, "text/plain", "There is no folder '" + request.QueryString["folder"] + "' in " + year + ".");
                        return;
                    }
                    Directory.Delete(deleteFolder, true);
                    Http.Reply(context, 200, "text/plain", "");
                    return;
                case "CreateHoldingPage":
                    string holdingFolder = Path.Combine(yearFolder, Checked(request.QueryString["folder"], "folder"));
                    Directory.CreateDirectory(holdingFolder);
                    File.WriteAllText(Path.Combine(holdingFolder, "index.html"), HoldingPage(request.QueryString));
                    Http.Reply(context, 200, "text/plain", "");
                    return;
                default:
                    Http.Reply(context, 400, "text/plain", "Unknown command '" + command + "'.");
                    return;
            }
        }

        private static IEnumerable<string> Lines(string text)
        {
            return text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(line => line.Trim());
        }

        private static string SiteUrl(HttpListenerRequest request, string home, string year, string folder)
        {
            return request.Url.GetLeftPart(UriPartial.Authority) + SitePath + Uri.EscapeDataString(home) + "/" + year + "/" + Uri.EscapeDataString(folder) + "/";
        }

        private static string Title(string html)
        {
            Match title = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline);
            return title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value).Replace("\r", " ").Replace("\n", " ") : "";
        }

        /// <summary>The page's meta tags named "prefix:Tag", as Tag=value;Tag=value.</summary>
        private static string MetaTags(string html)
        {
            return string.Join(";", Regex.Matches(html, "<meta name=\"[^\":]+:([^\"]+)\" content=\"([^\"]*)\"").Cast<Match>()
                .Select(m => m.Groups[1].Value + "=" + WebUtility.HtmlDecode(m.Groups[2].Value)));
        }

        private static string HoldingPage(System.Collections.Specialized.NameValueCollection form)
        {
            string title = string.Join(" - ", new[] { form["firsttitle"], form["secondtitle"], form["thirdtitle"] }.Where(t => !string.IsNullOrEmpty(t)));
            Func<string, string, string> meta = (tag, value) => "<meta name=\"results:" + tag + "\" content=\"" + WebUtility.HtmlEncode(value ?? "") + "\">\n";
            return "<!DOCTYPE html>\n<html>\n<head>\n<title>" + WebUtility.HtmlEncode(title) + "</title>\n"
                + meta("EventDate", form["eventdate"]) + meta("PageStatus", "Holding") + meta("Hidden", form["hide"])
                + "</head>\n<body>\n<h1>" + WebUtility.HtmlEncode(title) + "</h1>\n<p>" + WebUtility.HtmlEncode(form["message"]) + "</p>\n</body>\n</html>\n";
        }

        private static void ServeSite(HttpListenerContext context, State state)
        {
            string[] parts = context.Request.Url.AbsolutePath.Substring(SitePath.Length).Split('/').Select(Uri.UnescapeDataString).ToArray();
            if (parts.Length == 4 && parts[3] == "") parts[3] = "index.html";
            string path = parts.Length == 4 ? Path.Combine(state.Folder, "resultsloader", Checked(parts[0], "club"), Checked(parts[1], "year"), Checked(parts[2], "folder"), Checked(parts[3], "file")) : null;
            if (path == null || !File.Exists(path))
            {
                Http.Reply(context, 404, "text/plain", "Not found");
                return;
            }
            string type = path.EndsWith(".css") ? "text/css" : path.EndsWith(".js") ? "text/javascript" : path.EndsWith(".html") ? "text/html" : "application/octet-stream";
            Http.Reply(context, 200, type, File.ReadAllBytes(path));
        }
    }
}
