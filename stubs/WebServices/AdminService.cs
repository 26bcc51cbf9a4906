// A stand-in for the online services: what the services that are called with a licence's club and key share (the
// admin services under the admin base URL, backup upload and backup download). A request is answered only when its
// club and key are a pair of the state's clubs/keys.txt (one "club<TAB>key" a line), as the service's own list of
// the clubs it serves; any other pair is refused with 403 and a message, which the programs show.
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace WebServices
{
    public abstract class ClubService : IService
    {
        /// <summary>The last part of the path that the service answers (e.g. "adminmessage.service").</summary>
        protected abstract string FileName { get; }

        public virtual bool Answers(HttpListenerRequest request)
        {
            return request.Url.AbsolutePath.EndsWith("/" + FileName, StringComparison.OrdinalIgnoreCase);
        }

        public virtual void Answer(HttpListenerContext context, State state)
        {
            string club = context.Request.QueryString["club"];
            string key = context.Request.QueryString["key"];
            if (!Accepts(state, club, key))
            {
                Http.Reply(context, 403, "text/plain", "Club '" + club + "' with this key is not known to this service.");
                return;
            }
            Answer(context, state, club);
        }

        /// <summary>Answers a request whose club and key were accepted.</summary>
        protected abstract void Answer(HttpListenerContext context, State state, string club);

        private static bool Accepts(State state, string club, string key)
        {
            string keys = state.Read("clubs", "keys.txt");
            if (string.IsNullOrEmpty(club) || keys == null) return false;
            return keys.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split('\t'))
                .Any(pair => pair.Length == 2 && pair[0] == club && pair[1] == key);
        }

        /// <summary>A name from a request used as one file or folder name of the state: no path of its own.</summary>
        protected static string Checked(string name, string what)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(new[] { '/', '\\' }) >= 0 || name == "." || name == "..")
                throw new ArgumentException("Invalid " + what + ": '" + name + "'");
            return name;
        }

        /// <summary>A file name of the state for a new message: the time it came, to the millisecond.</summary>
        protected static string Stamp()
        {
            return DateTime.Now.ToString("yyyyMMdd-HHmmss-fff");
        }
    }
}
