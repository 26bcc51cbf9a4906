using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using GaldaVio.Common;
using Xunit;

namespace GaldaVio.Tests
{
    /// <summary>
    /// ReaderUI's language file: with the localization reading the languages folder beside
    /// ReaderUI.exe in its build output (as its Program does), the main window's Languages tab lists
    /// the shipped language, and choosing it shows its texts on the window.
    /// </summary>
    public class LanguageTests
    {
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        [Fact]
        public void TheLanguagesTabListsTheShippedLanguageAndChoosingItShowsItsTexts()
        {
            WindowThread.Run(ChooseTheLanguage);
        }

        private static void ChooseTheLanguage()
        {
            // ReaderUI's build output: the tests' own output path with ReaderUI's folder in place of theirs.
            string appPath = AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "GaldaVio.Tests"), "011_ReaderUI");
            string dataPath = Path.Combine(Path.GetTempPath(), "readerui-language-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);

            Type program = typeof(ReaderUI.FormMain).Assembly.GetType("ReaderUI.Program", true);
            var localization = new GaldaVio.Localization.Localization(Path.Combine(appPath, "languages")) { ThrowExceptions = false };
            localization.GetAvailableLanguages();
            program.GetField("Localization", Any).SetValue(null, localization);
            program.GetField("FileLog", Any).SetValue(null, new FileLogger(dataPath, "ReaderUI.log", SplitMode.Daily, LogLevel.Force));
            program.GetField("Reader", Any).SetValue(null, new Reader { BackupFileName = Path.Combine(dataPath, "backup.txt"), LogPath = dataPath });
            program.GetField("AppSourcePath", Any).SetValue(null, appPath);
            program.GetField("SettingsFileName", Any).SetValue(null, Path.Combine(dataPath, "ReaderUI.settings.xml"));
            program.GetField("BackupFileName", Any).SetValue(null, Path.Combine(dataPath, "backup.txt"));
            program.GetField("AssemblyName", Any).SetValue(null, "ReaderUI");
            program.GetField("ProductVersionString", Any).SetValue(null, "0.0.0");

            using (var form = new ReaderUI.FormMain())
            {
                form.Show();
                Application.DoEvents();
                T Control<T>(string name) => (T)typeof(ReaderUI.FormMain).GetField(name, Any).GetValue(form);

                var languages = Control<ListView>("lstVwLanguages");
                Assert.Single(languages.Items);
                Assert.Equal("English", languages.Items[0].Text);

                // Choosing it: the item is checked and the list's handler switches to it.
                languages.Items[0].Checked = false;
                languages.Items[0].Checked = true;
                typeof(ReaderUI.FormMain).GetMethod("lstVwLanguages_ItemChecked", Any).Invoke(form, new object[] { languages, new ItemCheckedEventArgs(languages.Items[0]) });

                Assert.Equal("en-GB", localization.CurrentLanguage.Code);
                Assert.True(languages.Items[0].Checked);
                Assert.Equal("Open / close connection", Control<LinkLabel>("lnkLblOpenClose").Text);
                // Without the file's text for it, the code's own fallback for this tab would read "Log".
                Assert.Equal("Plug-ins", Control<TabPage>("tabPlugins").Text);
                string missing = Control<System.Text.StringBuilder>("_missingLangItems").ToString();
                Assert.DoesNotContain("FormMain.lblEventCaption", missing);
                Assert.DoesNotContain("FormMain.rdoOutputDatabase", missing);
                Assert.DoesNotContain("FormMain.pnlDirectoryInfo", missing);
                form.Close();
            }
        }
    }
}
