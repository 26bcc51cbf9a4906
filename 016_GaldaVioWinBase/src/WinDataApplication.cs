/*
 * A base application class built around one database of type T, which is supplied at construction
 * and can only be read afterwards. While that database is closed, a view can be shown or opened
 * only if it carries the INoDatabaseConnectionRequiredView marker. While it is open, the toolbar
 * subtitle shows the connection legend. On stop it closes an open database before the base
 * shutdown runs. It also keeps the SQL Server install password in the ini file, protected for the
 * current user, and a nested class reads the state of the MSSQLSERVER Windows service through a
 * WMI query.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using GaldaVio.Data;
using GaldaVio.Base;
using System.Management;

namespace GaldaVio.WinBase
{
    public abstract class WinDataApplication<T> : WinApplication where T : Database
    {
        internal const string SQLServerInstalledPasswordIniSettingName = "SQLServerInstalledPassword";

        /// <summary>
        /// The password given to Install SQL Server, kept in the ini file protected for the current
        /// user (an empty one stays empty); a value stored unprotected is read as it stands.
        /// </summary>
        internal string SQLServerInstalledPassword
        {
            get
            {
                string value = GetIniSetting(SQLServerInstalledPasswordIniSettingName);
                // Reading reverses the setter's steps: base64-decode, then unprotect, then UTF-8
                // decode. Text that is not base64 raises FormatException. Base64 that cannot be
                // unprotected raises CryptographicException, for example a value protected under
                // another user account. In both cases the stored text is returned unchanged.
                try { return value.Length == 0 ? value : Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser)); }
                catch (FormatException) { return value; }
                catch (CryptographicException) { return value; }
            }
            // The protected bytes are base64-encoded so they fit in a text ini setting. Because of
            // the Length check, value must not be null.
            set { WriteIniSetting(SQLServerInstalledPasswordIniSettingName, value.Length == 0 ? value : Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser))); }
        }

        private T database;

        protected WinDataApplication(T database)
            : base()
        {
            this.database = database;
        }

        public T Database
        {
            get
            {
                return this.database;
            }
        }

        protected override void StopApplication()
        {
            // The IsOpen check lets stopping proceed when the database was never opened or has
            // already been closed.
            if (this.database.IsOpen) { this.database.Close(); }
            base.StopApplication();
        }

        public override  int DBVersion
        {
            get
            {
                return this.database.Version;
            }
        }

        public override bool CheckViewForShowOrOpen(View view, bool isOpen)
        {
            bool ok = true;

            // Marked views skip the database check entirely. For any other view a closed database
            // makes the result false.
            if (!(view is INoDatabaseConnectionRequiredView) && !this.Database.IsOpen)
            {
                ok = false;
            }

            // The base check runs only when the database rule has passed, so the base class never
            // sees views that this rule rejected.
            if (ok) { ok = base.CheckViewForShowOrOpen(view, isOpen); }

            return ok;
        }

        protected override string ToolbarDefaultSubtitle
        {
            get
            {
                T database = this.Database;
     
                if (database.IsOpen)
                {
                    return GaldaVio.Data.Database.ConnectionLegend(this.Database.ConnectionString, false);
                }
                else
                {
                    return base.ToolbarDefaultSubtitle;
                }
            }
        }

        /// <summary>
        /// Empty here, so it does nothing unless a subclass overrides it.
        /// </summary>
        protected internal virtual void OpenedDatabase()
        {
        }

        #region Sql Server Service

        public class SqlServerServiceStatus
        {
            public const string ServiceName = "MSSQLSERVER";

            private bool installed;
            private bool running;
            private bool autoStart;
            private bool delayedStart;

            /// <summary>
            /// Returns a status with every flag false when no service named MSSQLSERVER exists. It
            /// returns null, after logging, when the query or reading any property throws. Values
            /// are compared as lower-case strings. For example, Started "True" becomes "true", so
            /// running is true. StartMode "Manual" does not equal "auto", so autoStart is false.
            /// </summary>
            public static SqlServerServiceStatus GetStatus(GaldaVio.Base.Application application)
            {
                SqlServerServiceStatus result;

                try
                {
                    result = new SqlServerServiceStatus();

                    ManagementObjectSearcher
                                searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Service");

                    var collection = searcher.Get();

                    foreach (ManagementObject item in collection)
                    {
                        if (item.Properties["Name"].Value.ToString() == ServiceName)
                        {
                            result.installed = true;
                            result.running = item.Properties["Started"].Value.ToString().ToLower() == "true";
                            result.autoStart = item.Properties["StartMode"].Value.ToString().ToLower() == "auto";
                            try
                            {
                                result.delayedStart = item.Properties["DelayedAutoStart"].Value.ToString().ToLower() == "true";
                            }
                            catch (ManagementException)
                            {
                                //Operating systems that don't have an autostart/delayed start
                                result.delayedStart = true;
                            }
                            // Stops scanning at the first service with the matching name.
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Should work, but may fail on some systems (will be displayed in log)
                    application.LogExceptionNonVocal(ex);
                    result = null;
                }

                return result;
            }

            /// <summary>
            /// The constructor is private, so GetStatus is the only way to get an instance.
            /// </summary>
            private SqlServerServiceStatus()
            {
            }

            public bool Installed
            {
                get
                {
                    return this.installed;
                }
            }

            public bool Running
            {
                get
                {
                    return this.running;
                }
            }

            public bool AutoStart
            {
                get
                {
                    return this.autoStart;
                }
            }

            public bool DelayedStart
            {
                get
                {
                    return this.delayedStart;
                }
            }
        }
    }
    #endregion
}
