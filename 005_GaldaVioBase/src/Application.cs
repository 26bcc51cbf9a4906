using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace GaldaVio.Base
{
    /// <summary>
    /// Base of every GaldaVio program: its name and version, exception logging and messages, and
    /// the resources embedded in the program's assemblies. The host (WinApplication) decides where
    /// exceptions are logged and whether they are shown.
    /// </summary>
    public abstract class Application
    {
        public abstract string Name { get; }

        /// <summary>
        /// The version of the program's own assembly (the one that derives from this class).
        /// </summary>
        public Version Version
        {
            get { return GetType().Assembly.GetName().Version; }
        }

        /// <summary>
        /// The database version the program works with; programs without a database have none.
        /// </summary>
        public virtual int DBVersion
        {
            get { return 0; }
        }

        /// <summary>
        /// A development build is a debug build; it offers the test views and the ini overrides.
        /// </summary>
        public bool IsDevelopmentVersion
        {
            get
            {
#if DEBUG
                return true;
#else
                return false;
#endif
            }
        }

        public virtual bool PrintBordersOverride
        {
            get { return false; }
        }

        public virtual bool AutoLaunchPDF
        {
            get { return false; }
        }

        /// <summary>
        /// Logs the exception; when vocal, the user is also told.
        /// </summary>
        protected abstract void LogException(Exception e, bool vocal);

        public void LogException(Exception e)
        {
            LogException(e, true);
        }

        public void LogExceptionNonVocal(Exception e)
        {
            LogException(e, false);
        }

        /// <summary>
        /// The message of the exception followed by those of its inner exceptions, one a line.
        /// </summary>
        public string ExceptionMessage(Exception e)
        {
            StringBuilder message = new StringBuilder(e.Message);
            for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
            {
                message.Append("\r\n");
                message.Append(inner.Message);
            }
            return message.ToString();
        }

        /// <summary>
        /// The full report written to the log: program, version and time, then each exception
        /// (outermost first) with its type, message and stack trace.
        /// </summary>
        public string ExceptionStackTrace(Exception e, DateTime now)
        {
            StringBuilder trace = new StringBuilder();
            trace.AppendLine(Name + " v" + Version + " " + now.ToString("yyyy-MM-dd HH:mm:ss"));
            for (Exception ex = e; ex != null; ex = ex.InnerException)
            {
                if (ex != e) { trace.AppendLine("Inner exception:"); }
                trace.AppendLine(ex.GetType().FullName + ": " + ex.Message);
                if (ex.StackTrace != null) { trace.AppendLine(ex.StackTrace); }
            }
            return trace.ToString();
        }

        /// <summary>
        /// Opens the resource embedded under this file name in any loaded assembly (the name
        /// compares without case, as the full manifest name or its last part).
        /// </summary>
        public static Stream GetResourceStream(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic) { continue; }
                foreach (string resourceName in assembly.GetManifestResourceNames())
                {
                    if (string.Equals(resourceName, name, StringComparison.OrdinalIgnoreCase) ||
                        resourceName.EndsWith("." + name, StringComparison.OrdinalIgnoreCase))
                    {
                        return assembly.GetManifestResourceStream(resourceName);
                    }
                }
            }
            throw new FileNotFoundException("Embedded resource not found: " + name, name);
        }

        public static void SaveEmbeddedResource(string name, string fileName)
        {
            using (Stream resource = GetResourceStream(name))
            using (FileStream file = File.Create(fileName))
            {
                resource.CopyTo(file);
            }
        }
    }
}
