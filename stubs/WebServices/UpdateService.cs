// A stand-in for the online services: the update server that the update checks read (006 UpdateCheck), reached
// through the local update files ConfigPlus.update, GaldaVio.Firmware.update and ReaderUI.update, whose <url> names
// <base>/<product folder>/%channel%/update.xml. The paths are those of the programs' own addresses: /fwupdate/...
// (the firmware package), /reader/... (ReaderUI) and /configplus/... (ConfigPlus, which has no address of its own).
// A channel folder of the state, update/<path>/, holds release.txt ("name=value" lines: product, version, date,
// valid (one or more version patterns, e.g. "*"), download (a file name of the folder), description, and
// optionally infourl and history) and the files it names. update.xml is built from release.txt with the addresses
// of this server; any other name is the file of the folder, and a "<name>.zip" of which only the folder <name> is
// held is that folder zipped (the firmware package). changelog.htm, when held, is the update's change log.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;

namespace WebServices
{
    public class UpdateService : IService
    {
        private static readonly string[] Products = { "/fwupdate/", "/reader/", "/configplus/" };

        public bool Answers(HttpListenerRequest request)
        {
            return Products.Any(p => request.Url.AbsolutePath.StartsWith(p, StringComparison.OrdinalIgnoreCase));
        }

        public void Answer(HttpListenerContext context, State state)
        {
            string[] parts = context.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Any(p => p == ".." || p == "."))
            {
                Http.Reply(context, 400, "text/plain", "Invalid path.");
                return;
            }
            string name = parts.Last();
            string folder = Path.Combine(new[] { state.Folder, "update" }.Concat(parts.Take(parts.Length - 1)).ToArray());
            string folderUrl = "http://" + context.Request.Url.Authority + "/" + string.Join("/", parts.Take(parts.Length - 1)) + "/";

            if (name == "update.xml" && File.Exists(Path.Combine(folder, "release.txt")))
                Http.Reply(context, 200, "text/xml; charset=utf-8", UpdateXml(folder, folderUrl));
            else if (File.Exists(Path.Combine(folder, name)))
                Http.Reply(context, 200, ContentType(name), File.ReadAllBytes(Path.Combine(folder, name)));
            else if (name.EndsWith(".zip") && Directory.Exists(Path.Combine(folder, Path.GetFileNameWithoutExtension(name))))
                Http.Reply(context, 200, "application/zip", Zip(Path.Combine(folder, Path.GetFileNameWithoutExtension(name))));
            else
                Http.Reply(context, 404, "text/plain", "No update file " + context.Request.Url.AbsolutePath);
        }

        /// <summary>The update information of a channel folder, as the update check parses it.</summary>
        private static string UpdateXml(string folder, string folderUrl)
        {
            List<KeyValuePair<string, string>> release = File.ReadAllLines(Path.Combine(folder, "release.txt"))
                .Where(line => line.IndexOf('=') > 0)
                .Select(line => new KeyValuePair<string, string>(line.Substring(0, line.IndexOf('=')).Trim(), line.Substring(line.IndexOf('=') + 1).Trim())).ToList();
            Func<string, string> value = key => release.Where(p => p.Key == key).Select(p => p.Value).FirstOrDefault() ?? "";

            Version version = Version.Parse(value("version"));
            string download = value("download");
            long size = File.Exists(Path.Combine(folder, download)) ? new FileInfo(Path.Combine(folder, download)).Length
                : Directory.Exists(Path.Combine(folder, Path.GetFileNameWithoutExtension(download))) ? Zip(Path.Combine(folder, Path.GetFileNameWithoutExtension(download))).Length : 0;

            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<update>\n");
            xml.AppendFormat("  <product>{0}</product>\n", SecurityElement.Escape(value("product")));
            xml.AppendFormat("  <version major=\"{0}\" minor=\"{1}\" build=\"{2}\" revision=\"{3}\" />\n", version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
            xml.AppendFormat("  <date>{0}</date>\n", SecurityElement.Escape(value("date")));
            foreach (string valid in release.Where(p => p.Key == "valid").SelectMany(p => p.Value.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)))
                xml.AppendFormat("  <valid version=\"{0}\" />\n", SecurityElement.Escape(valid));
            xml.AppendFormat("  <updatedescription>{0}</updatedescription>\n", SecurityElement.Escape(value("description")));
            xml.AppendFormat("  <downloadurl>{0}</downloadurl>\n", SecurityElement.Escape(folderUrl + download));
            xml.AppendFormat("  <directdownload description=\"{0}\" size=\"{1}\" format=\"{2}\">{3}</directdownload>\n",
                SecurityElement.Escape(value("description")), size, Path.GetExtension(download).TrimStart('.'), SecurityElement.Escape(folderUrl + download));
            xml.AppendFormat("  <infourl>{0}</infourl>\n", SecurityElement.Escape(value("infourl")));
            xml.AppendFormat("  <changelog>{0}</changelog>\n", File.Exists(Path.Combine(folder, "changelog.htm")) ? SecurityElement.Escape(folderUrl + "changelog.htm") : "");
            xml.AppendFormat("  <complete_history>{0}</complete_history>\n", SecurityElement.Escape(value("history")));
            return xml.Append("</update>\n").ToString();
        }

        /// <summary>A folder's files (with its sub-folders) as a zip archive, their paths relative to the folder.</summary>
        private static byte[] Zip(string folder)
        {
            using (MemoryStream bytes = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(bytes, ZipArchiveMode.Create, true))
                {
                    foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        ZipArchiveEntry entry = zip.CreateEntry(file.Substring(folder.Length + 1).Replace('\\', '/'));
                        entry.LastWriteTime = new DateTimeOffset(File.GetLastWriteTime(file));
                        using (Stream target = entry.Open()) target.Write(File.ReadAllBytes(file), 0, (int)new FileInfo(file).Length);
                    }
                }
                return bytes.ToArray();
            }
        }

        private static string ContentType(string name)
        {
            switch (Path.GetExtension(name).ToLowerInvariant())
            {
                case ".xml": return "text/xml; charset=utf-8";
                case ".htm": case ".html": return "text/html; charset=utf-8";
                case ".txt": return "text/plain; charset=utf-8";
                default: return "application/octet-stream";
            }
        }
    }
}
