using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using GaldaVio.WinBase;
using Xunit;
using Forms = System.Windows.Forms;

namespace GaldaVio.Tests
{
    /// <summary>
    /// WinBase's drop-down list and question bar in an application window, as Mono draws
    /// them under Xvfb. A click is the mouse messages Forms hands a control, sent to the control that
    /// lies at the clicked point; a control is seen when its window lies inside the one that shows it.
    /// </summary>
    [Collection("AppDataEnvironment")]
    public class DropDownAndQuestionTests : IDisposable
    {
        /// <summary>
        /// This is the smallest application that opens straight into the picker view. The test
        /// takes the return of Run as the window having closed.
        /// </summary>
        private class PickApplication : WinApplication
        {
            public PickView Picker;
            public override string Name { get { return "Pick Test"; } }
            public override View StartView { get { return Picker; } }
            public void Run() { InitialiseApplication(); }
        }

        private class PickView : View
        {
            /// <summary>
            /// Course is volatile because DelayedBuild sets it on the window thread while the test
            /// thread polls it.
            /// </summary>
            public volatile DropDownList<string> Course;
            public PickView(PickApplication application) : base(application, null) { }
            public override string GetName() { return "Pick"; }
            protected override void DelayedBuild()
            {
                DropDownList<string> course = new DropDownList<string>(this);
                course.Label = "Course";
                // The first item, "Long", is the value the list starts with.
                course.SetDataDirect(new[] { "Long", "Middle", "Sprint" });
                Course = course;
            }
        }

        private readonly string appData;
        private readonly string oldAppData;
        private readonly string oldLocalAppData;

        public DropDownAndQuestionTests()
        {
            appData = Path.Combine(Path.GetTempPath(), "winbase-pick-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(appData);
            // The old values are kept for Dispose. LOCALAPPDATA is redirected too, so nothing
            // lands in the real profile.
            oldAppData = Environment.GetEnvironmentVariable("APPDATA");
            oldLocalAppData = Environment.GetEnvironmentVariable("LOCALAPPDATA");
            Environment.SetEnvironmentVariable("APPDATA", appData);
            Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.Combine(appData, "local"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("APPDATA", oldAppData);
            Environment.SetEnvironmentVariable("LOCALAPPDATA", oldLocalAppData);
            // Failing to delete the leftover folder does not fail the test.
            try { Directory.Delete(appData, true); } catch (IOException) { }
        }

        private static T OnWindow<T>(Func<T> function)
        {
            T result = default(T);
            // Forms controls are touched only on the thread that made them, so the call goes
            // through the first open form. That means a form must already be open. The result
            // comes back through the closure.
            Forms.Application.OpenForms[0].Invoke((Action)(() => { result = function(); }));
            return result;
        }

        private static object Field(object owner, string name)
        {
            // Private fields of base classes are not returned through the derived type, so each
            // level of the hierarchy is searched.
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null) return field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>A left click at a point of the control: button down, then up.</summary>
        private static void Click(Forms.Control control, Point point)
        {
            // WndProc is protected and is invoked directly, so the message reaches the control
            // without the real pointer or the message queue.
            MethodInfo wndProc = typeof(Forms.Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
            // The point is packed as Y in the high 16 bits and X in the low 16 bits, so (5, 5)
            // gives 0x00050005.
            IntPtr position = (IntPtr)((point.Y << 16) | (point.X & 0xFFFF));
            wndProc.Invoke(control, new object[] { Forms.Message.Create(control.Handle, 0x201, (IntPtr)1, position) });
            wndProc.Invoke(control, new object[] { Forms.Message.Create(control.Handle, 0x202, IntPtr.Zero, position) });
        }

        /// <summary>Starts the application window on the window thread, runs the check and closes it.</summary>
        private static void Run(Action<PickApplication> check)
        {
            PickApplication application = new PickApplication();
            application.Picker = new PickView(application);
            Exception failure = null;
            ManualResetEvent closed = new ManualResetEvent(false);
            // The finally sets closed even when Run throws, so the wait below never hangs on a
            // failed start. The exception is kept in failure.
            WindowThread.Post(() => { try { application.Run(); } catch (Exception e) { failure = e; } finally { closed.Set(); } });
            try
            {
                // This waits up to 20 s until the picker is current, its drop-down is built and a
                // form is open. Only then can OnWindow find a form.
                Assert.True(CommTestPty.WaitFor(() => application.CurrentOpenView == application.Picker && application.Picker.Course != null && Forms.Application.OpenForms.Count > 0, 20000), "the view did not open: " + failure);
                check(application);
            }
            finally
            {
                // As the user answering Yes to the exit question, so a question left open does not
                // keep the window open.
                if (Forms.Application.OpenForms.Count > 0)
                {
                    OnWindow(() =>
                    {
                        typeof(WinApplication).GetField("justSaidYesToExitQuestion", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(application, true);
                        Forms.Application.Exit();
                        return 0;
                    });
                }
                // The wait is bounded so that a window that does not close cannot hold up the test
                // run.
                closed.WaitOne(10000);
            }
            // An exception from the window thread is reported only here.
            Assert.Null(failure);
        }

        [Fact]
        public void ClickingTheDropDownShowsItsItemsInThePopupAndClickingOneSelectsIt()
        {
            Run(application =>
            {
                DropDownList<string> course = application.Picker.Course;
                Forms.TextBox text = (Forms.TextBox)Field(course, "textBoxControl");
                Forms.ToolStripDropDown popup = (Forms.ToolStripDropDown)Field(course, "popupControl");
                Forms.ListBox list = (Forms.ListBox)Field(course, "listBoxControl");
                Assert.Equal("Long", course.Value);

                OnWindow(() => { Click(text, new Point(5, 5)); return 0; });
                Assert.True(CommTestPty.WaitFor(() => OnWindow(() => popup.Visible), 5000), "the popup did not open");
                // This pause gives the popup time after it turns visible, before its items are
                // measured.
                Thread.Sleep(200);

                // Each item, as the list draws it, lies inside the popup, and the list is what the popup
                // has at the middle of "Middle".
                Point middle = OnWindow(() =>
                {
                    Assert.Equal(3, list.Items.Count);
                    Rectangle[] items = new Rectangle[3];
                    for (int i = 0; i < items.Length; i++)
                    {
                        // Each item is mapped from list coordinates to popup coordinates through
                        // screen coordinates.
                        items[i] = popup.RectangleToClient(list.RectangleToScreen(list.GetItemRectangle(i)));
                        Assert.True(popup.ClientRectangle.Contains(items[i]) && list.ClientRectangle.Contains(list.GetItemRectangle(i)), list.Items[i] + " at " + items[i] + " lies outside the popup " + popup.ClientRectangle);
                    }
                    // This is the centre of item 1, "Middle". An item at (0, 20, 100, 20) gives
                    // (50, 30).
                    Point centre = new Point(items[1].X + items[1].Width / 2, items[1].Y + items[1].Height / 2);
                    // The popup must report the list at that point, so nothing else covers it
                    // there.
                    Assert.Same(list, popup.GetChildAtPoint(centre));
                    // Click sends positions relative to the control it is given, so the centre
                    // goes back into list coordinates.
                    return list.PointToClient(popup.PointToScreen(centre));
                });

                OnWindow(() => { Click(list, middle); return 0; });
                Assert.True(CommTestPty.WaitFor(() => OnWindow(() => !popup.Visible), 5000), "the popup did not close");
                // Picking an item changes both the value and the text box.
                Assert.Equal("Middle", OnWindow(() => course.Value));
                Assert.Equal("Middle", OnWindow(() => text.Text));
            });
        }

        [Fact]
        public void AfterAnErrorTheNextQuestionShowsYesAndNoInItsBarAndYesAnswersIt()
        {
            Run(application =>
            {
                object toolbar = Field(application, "toolbar");
                // The bar and its buttons are private fields of the toolbar, read by reflection.
                Forms.Panel panel = (Forms.Panel)Field(toolbar, "messagePanel");
                Forms.Button yes = (Forms.Button)Field(toolbar, "yes");
                Forms.Button no = (Forms.Button)Field(toolbar, "no");

                // The first message after the start is an error, as a failed validation shows one.
                OnWindow(() => { application.ShowError("Please select a value."); return 0; });
                bool answered = false;
                // The question follows the error, so it must take over the same bar.
                OnWindow(() => { application.ShowQuestion("Cannot find the database. Do you want to create it?", () => answered = true); return 0; });
                Thread.Sleep(200);

                OnWindow(() =>
                {
                    Rectangle bar = panel.RectangleToScreen(panel.ClientRectangle);
                    foreach (Forms.Button button in new[] { yes, no })
                    {
                        Assert.True(button.Visible, button.Text + " is hidden");
                        Rectangle shown = button.RectangleToScreen(button.ClientRectangle);
                        // Each button must lie wholly inside the bar on screen, not just be marked
                        // visible.
                        Assert.True(bar.Contains(shown), button.Text + " at " + shown + " lies outside the question bar " + bar);
                    }
                    return 0;
                });

                OnWindow(() => { yes.PerformClick(); return 0; });
                // No wait comes before this check, so the answer callback must run within
                // PerformClick.
                Assert.True(answered);
                // Answering the question hides the bar.
                Assert.False(OnWindow(() => panel.Visible));
            });
        }
    }
}
