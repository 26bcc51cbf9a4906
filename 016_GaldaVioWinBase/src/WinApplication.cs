/*
 * Runs a Windows Forms shell that a concrete application derives from. The maximised main form
 * holds a logo, a version label and a navigation panel on the left, a toolbar with title,
 * breadcrumb, action buttons and a message bar along the top, and one open view filling the rest.
 * Views form a parent chain: OpenView walks down through automatic child views, CloseView and
 * GoHome walk back up, and every switch goes through DoOpenView, which rebuilds the title,
 * navigation buttons and toolbar. Questions, errors and background work all go through
 * Toolbar.StartMessage, whose locking kinds set the shared isLocked flag until MessageAcknowledge
 * clears it. InitialiseApplication must be called to create the user files, build the form and run
 * the message loop; the first activation then calls StartApplication and opens StartView.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.Base.SiData;
using GaldaVio.Constants;
using System.Text;
using GaldaVio.GPS;
using System.ComponentModel;
using System.Threading;
using System.Globalization;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace GaldaVio.WinBase
{
	/// <summary>
	/// Subclasses supply StartView and may override GetWarningMessage, ToolbarDefaultSubtitle,
	/// StartApplication and StopApplication; everything else is driven from InitialiseApplication.
	/// </summary>
	public abstract class WinApplication : Base.Application
	{
		/// <summary>
		/// Key names used with GetIniSetting and WriteIniSetting in the per-user ini file built by
		/// CheckUserFilesExist.
		/// </summary>
		public const string DefaultPrinterIniFileSetting = "DefaultPrinter";
		public const string PrintBordersOverrideIniFileSetting = "PrintBordersOverride";

		/// <summary>
		/// Looked for in helpFolder by the Help pull-down, which offers it as "User Guide" when
		/// present; VerifyHelpFiles also leaves it out of its "Not Exist" list.
		/// </summary>
		public const string UserGuideFilename = "userguide.html";

		/// <summary>
		/// Holds the folder last chosen for PDF output; PrintDialog reads it as the default and
		/// writes it back after a PDF choice, and ForcePrintPDFConnectionString uses it too.
		/// </summary>
		public const string PDFPrintFolderIniSetting = "PDFPrintFolder";

		public static readonly Color BackColourEnabled = Color.White;
		/// <summary>
		/// Also the main form's background and the background of the read-only message log box.
		/// </summary>
		public static readonly Color BackColourDisabled = Color.FromArgb(240, 240, 240);
		
		public static readonly Color ForeColourEnabled = Color.Black;

		/// <summary>
		/// A coloured notice that the toolbar shows to the right of its buttons, cut down to fit by
		/// ShortenTextToFit; Error gives white text on red and Warning white text on orange.
		/// </summary>
		protected class WarningMessage
		{
			public string Text { get; private set; }
			public Color ForeColour { get; private set; }
			public Color BackColour { get; private set; }
			public static WarningMessage Error(string text) { return new WarningMessage(text, Color.White, Color.Red); }
			public static WarningMessage Warning(string text) { return new WarningMessage(text, Color.White, Color.Orange); }

			public WarningMessage(string text, Color foreColour, Color backColour)
			{
				Text = text;
				ForeColour = foreColour;
				BackColour = backColour;
			}
		}
		#region Drawing

		/// <summary>
		/// The navigation panel sits at x 10 and is 200 wide, so its right edge is at 210;
		/// ResizeAll starts the view area 10 pixels after that unless in full screen.
		/// </summary>
		const int LeftPanelWidth = 210;

		/// <summary>
		/// Built once in InitialiseApplication; viewPanelBounds is recomputed by ResizeAll and
		/// handed to the open view on every resize.
		/// </summary>
		Form mainForm;
		PictureBox logoPanel;
		System.Windows.Forms.Label copyrightLabel;
		NavigationPanel navigationPanel;
		Toolbar toolbar;
		Rectangle viewPanelBounds;

		/// <summary>
		/// Hooked onto the form, the navigation panel, the toolbar and their buttons, so shortcut
		/// keys and the mouse back button work wherever focus is.
		/// </summary>
		internal void AddActionsToControl(System.Windows.Forms.Control control)
		{
			control.KeyDown += KeyDown;
			control.MouseUp += MouseUp;
		}

		/// <summary>
		/// While a message locks the application only the toolbar's Y and N answers are handled.
		/// Otherwise every WinAction's shortcut alternatives are tried in enum order and the first
		/// match runs.
		/// </summary>
		void KeyDown(object sender, KeyEventArgs e)
		{
			if (isLocked) { toolbar.HandleKeyDown(e); }
			else
			{
				foreach (WinAction action in Enum.GetValues(typeof(WinAction)))
				{
					Keys[][] keys = WinActionConstants.ShortcutKey(action);
					if (keys != null)
					{
						foreach(Keys[] keys2 in keys)
						{
							List<Keys> keys3 = new List<Keys>(keys2);
							// A combination matches when its list holds the pressed key and holds
							// Shift, Control and Alt exactly when each is held, so {Control, S}
							// fires for Ctrl+S but not for Ctrl+Shift+S or plain S.
							if (keys3.Contains(e.KeyCode) && keys3.Contains(Keys.Shift) == e.Shift && keys3.Contains(Keys.Control) == e.Control && keys3.Contains(Keys.Alt) == e.Alt)
							{
								DoAction(action);
								// Other matched keys are suppressed so the focused control does
								// not also receive them; Return is let through.
								if (e.KeyCode != Keys.Return) { e.SuppressKeyPress = true; }
								return;
							}
						}
					}
				}
			}
		}

		void MouseUp(object sender, MouseEventArgs e)
		{
			// XButton1 is the mouse's back button, mapped to going up one view.
			if (e.Button == MouseButtons.XButton1) { DoAction(WinAction.Up); }
		}

		internal Icon Icon { get { return mainForm.Icon; } }

		/// <summary>
		/// Does nothing until a view is open. Most actions are ignored while locked; FullScreen and
		/// Help still work then. Each view action also needs the open view to implement the
		/// matching interface, and some need its Enabled flag as well.
		/// </summary>
		public void DoAction(WinAction action)
		{
			if (CurrentOpenView != null)
			{
				switch (action)
				{
					case WinAction.Home: if (!isLocked) { ClearMessages(); GoHome(); } break;
					case WinAction.Up: if (!isLocked) { ClearMessages(); CloseView(); } break;
					case WinAction.Refresh: if (CurrentOpenView is IRefreshView && (CurrentOpenView as IRefreshView).RefreshEnabled && !isLocked) { ClearMessages(); (CurrentOpenView as IRefreshView).Refresh(); } break;
					// Save first checks CanSave, then asks each of the view's SaveQuestions in
					// turn and calls Save only after the last one goes on.
					case WinAction.Save: if (CurrentOpenView is ISaveView && (CurrentOpenView as ISaveView).SaveEnabled && !isLocked && (CurrentOpenView as ISaveView).CanSave()) { ClearMessages(); MultipleQuestions((CurrentOpenView as ISaveView).SaveQuestions, (CurrentOpenView as ISaveView).Save); } break;
					case WinAction.Delete:
						if (CurrentOpenView is IDeleteView && (CurrentOpenView as IDeleteView).DeleteEnabled && !isLocked)
						{
							ClearMessages();
							MultipleQuestion[] questions = (CurrentOpenView as IDeleteView).DeleteQuestions;
							// A view that supplies no delete questions still gets a plain
							// "Delete?" confirmation before Delete runs.
							if (questions.Length == 0)
							{
								questions = new MultipleQuestion[] { new MultipleQuestion("Delete?", true, null, null) };
							}
							MultipleQuestions(questions, (CurrentOpenView as IDeleteView).Delete);
						}
						// A sub-view deletes by opening its separate DeleteView; the open check
						// here may put an error on the toolbar and refuse. A view implementing
						// both interfaces gets both branches.
						if (CurrentOpenView is IDeleteSubView && (CurrentOpenView as IDeleteSubView).DeleteEnabled && !isLocked && CheckViewForShowOrOpen((CurrentOpenView as IDeleteSubView).DeleteView, true))
						{
							OpenView((CurrentOpenView as IDeleteSubView).DeleteView);
						}
						break;
					case WinAction.Print: if (CurrentOpenView is IPrintView && !isLocked) { ClearMessages(); (CurrentOpenView as IPrintView).DoPrint(); } break;
					case WinAction.FullScreen: ToggleFullScreen(); break;
					case WinAction.Help: LaunchHelp(); break;
					// After Yes, Application.Exit raises FormClosing, where the open view's own
					// closing question may still be asked before the form shuts.
					case WinAction.Exit: if (!isLocked) { ShowQuestion("This will close " + Name + ". Continue?", System.Windows.Forms.Application.Exit); } break;
					case WinAction.Search: if (CurrentOpenView is ISearchView && !isLocked) { ClearMessages(); (CurrentOpenView as ISearchView).Search(); } break;
					case WinAction.Clear: if (CurrentOpenView is IClearView && !isLocked) { (CurrentOpenView as IClearView).ClearCriteria(); } break;
					case WinAction.ReadFile: if (CurrentOpenView is IReadFileView && !isLocked) { ClearMessages(); (CurrentOpenView as IReadFileView).ReadFile(); } break;
					case WinAction.WriteFile: if (CurrentOpenView is IWriteFileView && !isLocked) { ClearMessages(); (CurrentOpenView as IWriteFileView).WriteFile(); } break;
					default: throw new ApplicationException("Unknown action: " + action.ToString());
				}
			}
		}

		/// <summary>
		/// The questions are copied into a queue so the caller's array is left whole, and the
		/// recursive overload asks them one at a time.
		/// </summary>
		public void MultipleQuestions(MultipleQuestion[] questions, YesOrNoDelegate afterQuestions)
		{
			Queue<MultipleQuestion> questionQueue = new Queue<MultipleQuestion>(questions);
			MultipleQuestions(questionQueue, afterQuestions);
		}

		void MultipleQuestions(Queue<MultipleQuestion> questionsQueue, YesOrNoDelegate afterQuestions)
		{
			// Each question gets a continuation that asks the next one, so with two questions: ask
			// the first, its continuation asks the second, whose continuation runs afterQuestions.
			// An empty queue runs afterQuestions at once; a question whose AskQuestion never calls
			// the continuation ends the chain there.
			if (questionsQueue.Count == 0) { afterQuestions(); }
			else { questionsQueue.Dequeue().AskQuestion(this, delegate { MultipleQuestions(questionsQueue, afterQuestions); }); }
		}

		/// <summary>
		/// Offers a conversion only for text that is wholly lower case and has at least one cased
		/// letter: "smith" gets a question to become "Smith", while "Smith", "123" and empty text
		/// get an empty array.
		/// </summary>
		public static MultipleQuestion[] ProperCaseQuestion(TextBoxText textBox)
		{
			if(!string.IsNullOrEmpty(textBox.Value) && textBox.Value.ToLower() == textBox.Value && textBox.Value.ToUpper() != textBox.Value)
			{
				return new MultipleQuestion[] { new MultipleQuestion("Convert \"" + textBox.Value + "\" to Proper Case?", false, delegate { textBox.Value = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(textBox.Value); }, null) };
			}
			return new MultipleQuestion[] { };
		}

		/// <summary>
		/// The circle is inset 1 pixel and shrunk 2 so the 1-pixel outline stays inside a
		/// canvasDimension square: location (0,0) with 16 gives an ellipse at (1,1) of size 14.
		/// </summary>
		public static void DrawStatusCircle(Graphics graphics, Point location, int canvasDimension, Color colour)
		{
			Rectangle circle = new Rectangle(location.X + 1, location.Y + 1, canvasDimension - 2, canvasDimension - 2);
			graphics.FillEllipse(new SolidBrush(colour), circle);
			graphics.DrawEllipse(new Pen(Color.Black), circle);
		}

		/// <summary>
		/// Called on every ConfigureToolbar; null hides the warning label.
		/// </summary>
		protected virtual WarningMessage GetWarningMessage() { return null; }

		void mainForm_Resize(object sender, EventArgs e)
		{
			ResizeAll();
		}

		/// <summary>
		/// Wraps the error so both the log and a modal MessageBox say the application must close,
		/// with the real exception kept as the inner one.
		/// </summary>
		void LogExceptionTerminal(Exception e)
		{
			Exception formalE = new ApplicationException(Name + " has encountered an unrecoverable error and must close.", e);

			WriteExceptionToLog(formalE);

			MessageBox.Show(ExceptionMessage(formalE), Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// The error is always logged; vocal also puts its message on the toolbar's error bar and
		/// in the message log.
		/// </summary>
		protected override void LogException(Exception e, bool vocal)
		{
			WriteExceptionToLog(e);

			if (vocal) { ShowError(ExceptionMessage(e)); }
		}

		/// <summary>
		/// Each entry is one CSV row: a timestamp, then the stack trace in quotes with any inner
		/// quotes doubled, as CSV escaping needs. An IOException, such as the file being in use, is
		/// dropped so logging never throws it.
		/// </summary>
		void WriteExceptionToLog(Exception e)
		{
			try
			{
				DateTime now = DateTime.Now;
				using (StreamWriter sw = new StreamWriter(logFile, true, Encoding.UTF8))
				{
					sw.Write(CommonFunctions.DateTimeToXmlString(now, false));
					sw.Write(",\"");
					sw.Write(ExceptionStackTrace(e, now).Replace("\"", "\"\""));
					sw.WriteLine("\"");
				}
			}
			catch (IOException)
			{
				// nothing to do
			}
		}

		/// <summary>
		/// Stacks logo, version label and navigation panel down the left, then fits the toolbar and
		/// view area to the form. With a 1024x768 form and an 83-pixel toolbar the view area is X
		/// 220, Y 88, width 1024-220-20 = 784, height 768-88-40 = 640; in full screen X is 10 and
		/// the width 994.
		/// </summary>
		void ResizeAll()
		{
			logoPanel.Location = new Point(24, 2);
			logoPanel.Size = logoPanel.PreferredSize;
			copyrightLabel.Location = new Point(10, logoPanel.Bottom + 5); copyrightLabel.Width = 200; copyrightLabel.Height = copyrightLabel.PreferredHeight;
			// The navigation panel runs from below the version label to 45 pixels above the form's
			// bottom edge.
			navigationPanel.Location = new Point(10, copyrightLabel.Bottom + 5); navigationPanel.Width = 200; navigationPanel.Height = mainForm.Height - navigationPanel.Top - 45;
			viewPanelBounds = new Rectangle();
			viewPanelBounds.Y = toolbar.RequiredHeight + 5;
			viewPanelBounds.X = 10 + (fullScreen ? 0 : LeftPanelWidth);
			viewPanelBounds.Height = mainForm.Height - viewPanelBounds.Top - 40;
			viewPanelBounds.Width = mainForm.Width - viewPanelBounds.Left - 20;
			toolbar.Location = new Point(viewPanelBounds.Left, 5);
			toolbar.Width = viewPanelBounds.Width;
			toolbar.DoResize();
			// Left-column visibility and the control box only change once the form is shown.
			if (mainForm.Visible)
			{
				logoPanel.Visible = !fullScreen;
				copyrightLabel.Visible = !fullScreen;
				navigationPanel.Visible = !fullScreen;
				mainForm.ControlBox = !fullScreen;
			}
			// No view is open until the first activation has run.
			if (CurrentOpenView != null) { ResizeViewAndControls(); }
		}

		internal void ResizeViewAndControls() { CurrentOpenView.DoResize(viewPanelBounds); }

		/// <summary>
		/// Keeps a pool of buttons that only grows; ShowActions reuses them for each view and hides
		/// any left over.
		/// </summary>
		class NavigationPanel : Panel
		{
			const int ButtonHeight = 25;

			class NavigationPanelButton
			{
				WinApplication application;
				NavigationPanel panel;
				int _nPosition;
				SiButton _objButton;
				INavigationPanelItem action;
				
				public NavigationPanelButton(WinApplication application, NavigationPanel panel, int nPosition)
				{
					this.application = application;
					this.panel = panel;
					_nPosition = nPosition;

					_objButton = new SiButton();
					application.AddActionsToControl(_objButton);
					panel.Controls.Add(_objButton);
					// Button i sits at y = i * 25 but is 26 high, so neighbouring buttons overlap
					// by one pixel and share a border line.
					_objButton.Location = new Point(0, _nPosition * ButtonHeight);
					_objButton.Height = ButtonHeight + 1;
					_objButton.Width = panel.Width;
					_objButton.Visible = false;
					_objButton.Click += _objButton_Click;
				}

				/// <summary>
				/// Messages are cleared on every click, but navigation only happens while the
				/// application is unlocked.
				/// </summary>
				void _objButton_Click(object sender, EventArgs e)
				{
					application.ClearMessages();
					if (action != null && !application.IsLocked) { action.Navigate(application); }
				}

				/// <summary>
				/// A null item hides the button. The label is worked out from the current open
				/// view, so it must be set again after each view change.
				/// </summary>
				public void SetAction(INavigationPanelItem action)
				{
					this.action = action;

					_objButton.Visible = action != null;

					if (action != null)
					{
						_objButton.Text = action.Name(application, application.currentOpenView);
						_objButton.ForeColor = ForeColourEnabled;
						_objButton.Image = System.Drawing.Image.FromStream(GetResourceStream(action.Image));
						_objButton.ShortcutKey = action.ShortcutKeys;
					}
				}

				public bool Locked { set { _objButton.Enabled = !value; } }
			}

			WinApplication application;
			List<NavigationPanelButton> buttons = new List<NavigationPanelButton>();

			public NavigationPanel(WinApplication application)
			{
				this.application = application;

				application.AddActionsToControl(this);

				AutoScroll = true;
			}

			/// <summary>
			/// With five pooled buttons and a view giving three items, buttons 0 to 2 take the
			/// items and 3 and 4 are hidden; a sixth item would create a new button at y 125.
			/// </summary>
			public void ShowActions()
			{
				int i = 0;

				if (application.currentOpenView != null)
				{
					foreach (INavigationPanelItem item in application.currentOpenView.GetNavigationPanelActions())
					{
						if (i >= buttons.Count)
						{
							NavigationPanelButton button = new NavigationPanelButton(application, this, i);
							buttons.Add(button);
						}
						buttons[i].SetAction(item);
						// Each button is enabled or disabled to match the current lock.
						buttons[i].Locked = application.isLocked;
						i++;
					}
				}
				while (i < buttons.Count) { buttons[i++].SetAction(null); }
			}
		}

		/// <summary>
		/// Makes a WinAction into a navigation item; Navigate goes through DoAction, so the same
		/// lock and interface checks apply as for the toolbar.
		/// </summary>
		internal class NavigationPanelAction : INavigationPanelItem
		{
			WinAction action;

			public NavigationPanelAction(WinAction action)
			{
				this.action = action;
			}

			public void Navigate(WinApplication application) { application.DoAction(action); }
			public string Name(WinApplication application, View view) { return WinActionConstants.Label(action, application, view); }
			public string Image { get { return WinActionConstants.Image(action); } }
			public Keys[][] ShortcutKeys { get { return WinActionConstants.ShortcutKey(action); } }
		}

		/// <summary>
		/// A navigation item that opens one fixed view. Its label comes from that view and not from
		/// the view argument, and it has no shortcut.
		/// </summary>
		internal class NavigationPanelView : INavigationPanelItem
		{
			View view;

			public NavigationPanelView(View view)
			{
				this.view = view;
			}

			public void Navigate(WinApplication application) { application.OpenView(view); }
			public string Name(WinApplication application, View view) { return this.view.GetName(); }
			public string Image { get { return "View.gif"; } }
			public Keys[][] ShortcutKeys { get { return null; } }
		}

		/// <summary>
		/// Lets the navigation panel show actions and views alike: a click calls Navigate, and the
		/// label, image resource name and shortcut keys are read when the button is set.
		/// </summary>
		protected internal interface INavigationPanelItem
		{
			void Navigate(WinApplication application);
			string Name(WinApplication application, View view);
			string Image { get; }
			Keys[][] ShortcutKeys { get; }
		}

		/// <summary>
		/// The top strip. A move handle shows only in full screen, followed by the title and
		/// breadcrumb. Action buttons and the warning label sit at y 20, the message bar at y 50,
		/// and a toggle shows a log of earlier info and error messages below it.
		/// </summary>
		class Toolbar : Panel
		{
			public enum MessageType { Info, Error, Question, SuperQuestion, Processing }

			/// <summary>
			/// 83 covers the message bar (top 50, height 31) with two pixels below it;
			/// RequiredHeight adds the 200-pixel log and a 5-pixel gap when the log is shown.
			/// </summary>
			const int StandardToolbarHeight = 83, PreviousMessagesHeight = 200;
			/// <summary>
			/// Compared without regard to case in OK, so typing "yes" also confirms.
			/// </summary>
			const string SuperConfirmPassword = "YES";
			/// <summary>
			/// A dot is added every 2000 ms while a process runs and the count wraps after 30.
			/// DoResize also uses 30 as the narrow button width.
			/// </summary>
			const int ButtonWidthWithDescription = 85, HorizSpacing = 5, ProcessingDotEveryMillis = 2000, ProcessingMaxDots = 30;
			/// <summary>
			/// Question and SuperQuestion both fall to the default pale turquoise.
			/// </summary>
			static Color MessageTypeColour(MessageType type)
			{
				switch (type)
				{
					case MessageType.Info: return Color.LightGoldenrodYellow;
					case MessageType.Error: return Color.Pink;
					case MessageType.Processing: return Color.PaleGreen;
					default: return Color.PaleTurquoise;
				}
			}

			WinApplication application;
			PictureBox move;
			System.Windows.Forms.Label title, path;
			SiButton[] buttons;
			System.Windows.Forms.Label warningMessageLabel;
			Panel messagePanel;
			System.Windows.Forms.Label message, superQuestionInstruction;
			System.Windows.Forms.TextBox superQuestionBox;
			System.Windows.Forms.Button ok, yes, no, showPreviousMessages;
			System.Windows.Forms.TextBox previousMessagesTextBox;
			WarningMessage warningMessage;

			/// <summary>
			/// A null messageType means the message bar is hidden. previousMessages keeps info and
			/// error lines oldest first, and the log box shows them reversed.
			/// </summary>
			MessageType? messageType = null;
			List<string> previousMessages = new List<string>();
			string messageText;
			/// <summary>
			/// Replaced each time StartMessage shows a message; Yes and No call them after
			/// acknowledging.
			/// </summary>
			YesOrNoDelegate yesDelegate, noDelegate;
			int processingNumDots;

			public Toolbar(WinApplication application)
			{
				this.application = application;

				application.AddActionsToControl(this);

				// left
				move = new PictureBox();
				move.Left = 0;
				move.SizeMode = PictureBoxSizeMode.AutoSize;
				move.Image = System.Drawing.Image.FromStream(GetResourceStream("Move.gif"));
				move.MouseDown += move_MouseDown;
				Controls.Add(move);
				title = new System.Windows.Forms.Label(); title.Font = Fonts.Title; title.AutoSize = true;
				Controls.Add(title);
				path = new System.Windows.Forms.Label(); path.Font = Fonts.Default; path.AutoSize = true;
				Controls.Add(path);

				// right
				buttons = new SiButton[]
				{
					new SiButtonToolbarWinAction(this, WinAction.FullScreen),
					new SiButtonToolbarPullDownHelp(this),
					new SiButtonToolbarWinAction(this, WinAction.Search),
					new SiButtonToolbarWinAction(this, WinAction.Refresh),
					new SiButtonToolbarWinAction(this, WinAction.Save),
					new SiButtonToolbarWinAction(this, WinAction.Delete),
					new SiButtonToolbarPullDownActions(this),
				};
				// The array order is the left-to-right order on screen. Every button stays hidden
				// until ConfigureToolbar sets its visibility for the open view.
				for (int i = 0; i < buttons.Length; i++)
				{
					application.AddActionsToControl(buttons[i]);
					buttons[i].Visible = false;
					buttons[i].Top = 20;
					Controls.Add(buttons[i]);
				}
				// Placed after the visible buttons by DoResize and shown only while
				// GetWarningMessage returns a notice.
				warningMessageLabel = new System.Windows.Forms.Label();
				application.AddActionsToControl(warningMessageLabel);
				warningMessageLabel.Visible = false;
				warningMessageLabel.Top = 20;
				warningMessageLabel.TextAlign = ContentAlignment.MiddleLeft;
				Controls.Add(warningMessageLabel);

				// question bar
				messagePanel = new Panel();
				messagePanel.BorderStyle = BorderStyle.FixedSingle;
				messagePanel.Visible = false;
				messagePanel.Top = 50; messagePanel.Height = 31;
				// The Y and N underline state can only be sent once the panel has a handle; see
				// messagePanel_HandleCreated.
				messagePanel.HandleCreated += messagePanel_HandleCreated;
				Controls.Add(messagePanel);
				message = new System.Windows.Forms.Label();
				message.AutoSize = false;
				message.Font = Fonts.Title;
				message.Left = 0; message.Top = 6;
				message.AutoEllipsis = true;
				message.TextAlign = ContentAlignment.TopLeft;
				message.BorderStyle = BorderStyle.None;
				messagePanel.Controls.Add(message);
				superQuestionInstruction = new System.Windows.Forms.Label();
				superQuestionInstruction.AutoSize = true;
				superQuestionInstruction.Font = Fonts.Default;
				superQuestionInstruction.Top = 6;
				superQuestionInstruction.TextAlign = ContentAlignment.MiddleRight;
				messagePanel.Controls.Add(superQuestionInstruction);
				superQuestionBox = new System.Windows.Forms.TextBox();
				superQuestionBox.Top = 4; superQuestionBox.Height = 25; superQuestionBox.Width = 60;
				superQuestionBox.BorderStyle = BorderStyle.FixedSingle;
				superQuestionBox.KeyDown += superQuestionBox_KeyDown;
				messagePanel.Controls.Add(superQuestionBox);
				ok = new System.Windows.Forms.Button();
				StyleMessageButton(ok);
				ok.Text = "OK";
				ok.Click += ok_Click;
				messagePanel.Controls.Add(ok);
				yes = new System.Windows.Forms.Button(); StyleMessageButton(yes);
				yes.Text = "&Yes";
				yes.Click += yes_Click;
				// Y and N are also caught by HandleKeyDown while the application is locked, so
				// they answer without focus on the buttons.
				ToolTip yesToolTip = new ToolTip();
				yesToolTip.SetToolTip(yes, "Press Y");
				messagePanel.Controls.Add(yes);
				no = new System.Windows.Forms.Button(); StyleMessageButton(no);
				no.Text = "&No";
				no.Click += no_Click;
				ToolTip noToolTip = new ToolTip();
				noToolTip.SetToolTip(no, "Press N");
				messagePanel.Controls.Add(no);

				showPreviousMessages = new System.Windows.Forms.Button();
				showPreviousMessages.Top = 50;
				showPreviousMessages.Width = 31; showPreviousMessages.Height = 31;
				showPreviousMessages.Image = System.Drawing.Image.FromStream(GetResourceStream("ToggleDown.gif"));
				showPreviousMessages.Click += previousMessages_Click;
				ToolTip showPreviousMessagesToolTip = new ToolTip();
				showPreviousMessagesToolTip.SetToolTip(showPreviousMessages, "Show previous messages");
				Controls.Add(showPreviousMessages);

				previousMessagesTextBox = new System.Windows.Forms.TextBox();
				previousMessagesTextBox.BorderStyle = BorderStyle.FixedSingle;
				previousMessagesTextBox.Visible = false;
				previousMessagesTextBox.ReadOnly = true;
				previousMessagesTextBox.BackColor = BackColourDisabled;
				previousMessagesTextBox.Multiline = true;
				previousMessagesTextBox.ScrollBars = ScrollBars.Vertical;
				// Sits 5 pixels under the message bar; DoResize gives it the full toolbar width.
				previousMessagesTextBox.Top = messagePanel.Bottom + 5;
				previousMessagesTextBox.Height = PreviousMessagesHeight;
				Controls.Add(previousMessagesTextBox);
			}

			/// <summary>
			/// 296 is the decimal form of the WM_UPDATEUISTATE message number.
			/// </summary>
			const int WM_UPDATEUISTATE = 296;

			// constants from winuser.h
			const int UISF_HIDEFOCUS = 0x1;
			const int UISF_HIDEACCEL = 0x2;
			const int UIS_CLEAR = 2;

			void messagePanel_HandleCreated(object sender, EventArgs e)
			{
				// Clearing the hide-accelerator and hide-focus UI state makes the Y and N
				// underlines show at all times, not only after Alt is pressed. The wParam high
				// word holds the flags and the low word holds UIS_CLEAR. The buttons' handles are
				// made here, once the panel has its own, so that they are made inside it.
				SendMessage(yes.Handle, WM_UPDATEUISTATE, (UISF_HIDEFOCUS | UISF_HIDEACCEL) << 16 | UIS_CLEAR, 0);
				SendMessage(no.Handle, WM_UPDATEUISTATE, (UISF_HIDEFOCUS | UISF_HIDEACCEL) << 16 | UIS_CLEAR, 0);
			}

			/// <summary>
			/// Hidden until ShowMessage decides which buttons apply; 25 high at top 2 inside the
			/// 31-pixel bar.
			/// </summary>
			void StyleMessageButton(System.Windows.Forms.Button button)
			{
				button.Visible = false;
				button.AutoSize = false;
				button.Top = 2; button.Height = 25; button.Width = 50;
				button.FlatStyle = FlatStyle.Flat;
				button.FlatAppearance.BorderColor = Color.Black;
				button.FlatAppearance.BorderSize = 1;
			}

			void move_MouseDown(object sender, MouseEventArgs e)
			{
				// The handle is visible only in full screen, and dragging it moves the window by
				// way of WinApplication.Drag.
				if (application.IsFullScreen && e.Button == MouseButtons.Left)
				{
					WinApplication.Drag(application.mainForm.Handle);
				}
			}

			/// <summary>
			/// Return submits the typed word and N answers No. Because "YES" has no N, blocking
			/// that key does not stop the word being typed.
			/// </summary>
			void superQuestionBox_KeyDown(object sender, KeyEventArgs e)
			{
				if (e.KeyCode == Keys.Return)
				{
					e.SuppressKeyPress = true;
					OK();
				}
				if (NoVisible && e.KeyCode == Keys.N)
				{
					e.SuppressKeyPress = true;
					No();
				}
			}

			/// <summary>
			/// The text is rebuilt just before showing so it includes messages added while hidden.
			/// ResizeAll follows because RequiredHeight grows or shrinks by 205 pixels and the view
			/// area must move with it.
			/// </summary>
			void previousMessages_Click(object sender, EventArgs e)
			{
				if (previousMessagesTextBox.Visible)
				{
					showPreviousMessages.Image = System.Drawing.Image.FromStream(GetResourceStream("ToggleDown.gif"));
				}
				else
				{
					RedrawPreviousMessagesText();
					showPreviousMessages.Image = System.Drawing.Image.FromStream(GetResourceStream("ToggleUp.gif"));
				}
				previousMessagesTextBox.Visible = !previousMessagesTextBox.Visible;
				application.ResizeAll();
			}

			/// <summary>
			/// A reversed copy puts the newest message first while the list itself stays oldest
			/// first for new additions.
			/// </summary>
			void RedrawPreviousMessagesText()
			{
				string[] previousMessagesArray = previousMessages.ToArray();
				Array.Reverse(previousMessagesArray);
				previousMessagesTextBox.Clear();
				previousMessagesTextBox.Text = "Error/Info Message Log:\r\n\r\n" + string.Join("\r\n", previousMessagesArray);
			}

			void ok_Click(object sender, EventArgs e) { OK(); }
			void yes_Click(object sender, EventArgs e) { Yes(); }
			void no_Click(object sender, EventArgs e) { No(); }
			/// <summary>
			/// Reached from the application's KeyDown only while locked. Y answers plain questions
			/// only; N answers both kinds, so a SuperQuestion still needs the word typed to say
			/// yes.
			/// </summary>
			public void HandleKeyDown(KeyEventArgs e)
			{
				if (YesVisible && e.KeyCode == Keys.Y)
				{
					Yes();
					e.SuppressKeyPress = true;
				}
				if (NoVisible && e.KeyCode == Keys.N)
				{
					No();
					e.SuppressKeyPress = true;
				}
			}

			/// <summary>
			/// A wrong word keeps the question open and turns the prompt into a red "Try Again:".
			/// DoResize follows because the auto-sized prompt changes width and the controls to its
			/// left must shift.
			/// </summary>
			void OK()
			{
				if (superQuestionBox.Text.ToLower() == SuperConfirmPassword.ToLower()) { Yes(); }
				else
				{
					superQuestionInstruction.Text = "Try Again:";
					superQuestionInstruction.ForeColor = Color.Red;
					superQuestionBox.Focus();
					DoResize();
				}
			}

			/// <summary>
			/// MessageAcknowledge runs first and unlocks and clears the bar, so a delegate can
			/// start a new message, such as the next of MultipleQuestions, without it being wiped
			/// straight after.
			/// </summary>
			void Yes() { application.MessageAcknowledge(); if (yesDelegate != null) { yesDelegate(); } }
			void No() { application.MessageAcknowledge(); if (noDelegate != null) { noDelegate(); } }

			/// <summary>
			/// Walks from the open view up its parents, adding a crumb for each view that shows
			/// one. The nearest non-empty DataTableCacheRepresentations of a parent become the
			/// title's subtitle, and higher ones are appended to that view's crumb. With open view
			/// "Edit" whose parent has ["A","B"], the title reads "Edit - A - B".
			/// </summary>
			public void ConfigureToolbar()
			{
				string subtitle = string.Empty;
				List<string> breadcrumb = new List<string>();
				for (View view = application.currentOpenView; view != null; view = view.ParentView)
				{
					if (view.ShowBreadcrumb)
					{
						string breadcrumbText = view.GetName();
						if (view.ParentView != null)
						{
							string[] repArray = view.ParentView.DataTableCacheRepresentations;
							if (repArray != null && repArray.Length > 0)
							{
								string rep = string.Join(" - ", repArray);
								if (string.IsNullOrEmpty(subtitle)) { subtitle = rep; }
								else { breadcrumbText = breadcrumbText + " - " + rep; }
							}
						}
						breadcrumb.Add(breadcrumbText);
					}
				}
				// With no cached representation the subclass's default subtitle is used, and if
				// that is empty the title is only the view name.
				if (string.IsNullOrEmpty(subtitle)) { subtitle = application.ToolbarDefaultSubtitle; }
				string titleText = application.currentOpenView.GetName();
				if (!string.IsNullOrEmpty(subtitle)) { titleText = titleText + " - " + subtitle; }
				// Ampersands are doubled so the labels do not treat them as mnemonic prefixes.
				title.Text = titleText.Replace("&", "&&");
				string[] breadcrumbArray = breadcrumb.ToArray();
				Array.Reverse(breadcrumbArray);
				path.Text = "[" + string.Join(" » ", breadcrumbArray).Replace("&", "&&") + "]";
				// The breadcrumb shows only when there is more than one crumb, so a lone view
				// shows just its title.
				path.Visible = breadcrumb.Count > 1;

				// Every entry of buttons is cast to SiButtonToolbar, so each button in that array
				// must derive from it.
				foreach (SiButton buttonBase in buttons)
				{
					SiButtonToolbar button = buttonBase as SiButtonToolbar;
					button.ConfigureToolbarButton(application.currentOpenView);
				}

				warningMessage = application.GetWarningMessage();

				DoResize();
			}

			/// <summary>
			/// Info and Error lines are logged and never lock. Question, SuperQuestion and
			/// Processing lock the application and leave the text for CloseCurrentViewWithQuestion
			/// to show. A locking message always replaces the current one, but a non-locking one is
			/// dropped while locked, so an info line cannot hide an unanswered question.
			/// </summary>
			public void StartMessage(MessageType messageType, string messageText, YesOrNoDelegate yesDelegate = null, YesOrNoDelegate noDelegate = null)
			{
				string lockedMessage = null;
				switch (messageType)
				{
					case MessageType.Info:
					case MessageType.Error:
						previousMessages.Add(DateTime.Now.ToLongTimeString() + " " + messageType.ToString().ToUpper() + ": " + messageText);
						if (previousMessagesTextBox.Visible) { RedrawPreviousMessagesText(); }
						break;
					case MessageType.Question: lockedMessage = "You may not exit the application while there is a question waiting to be answered."; ; break;
					case MessageType.SuperQuestion: lockedMessage = "You may not exit the application while there is a question waiting to be answered."; ; break;
					case MessageType.Processing: lockedMessage = "There is a process active on this screen you may not exit until it is complete."; break;
				}
				if (!string.IsNullOrEmpty(lockedMessage) || !application.IsLocked)
				{
					this.messageType = messageType;
					this.messageText = messageText;
					this.yesDelegate = yesDelegate;
					this.noDelegate = noDelegate;
					// Resets the dot count and the super-question prompt and box left over from
					// any earlier message.
					processingNumDots = 0;
					superQuestionInstruction.Text = "Type YES:";
					superQuestionInstruction.ForeColor = Color.Black;
					superQuestionBox.Clear();
					ShowMessage();
					if (!string.IsNullOrEmpty(lockedMessage))
					{
						// Writes the application's lock fields directly, then LockOrUnlockControls
						// redraws the view and reconfigures the toolbar and navigation so they
						// show as disabled.
						application.lockedMessage = lockedMessage;
						application.isLocked = true;
						application.LockOrUnlockControls();
					}
					switch (messageType)
					{
						// Focus goes to the bar for a question so Y and N reach KeyDown, to the
						// text box for a SuperQuestion, and a Processing message starts its dot
						// timer.
						case MessageType.Question: messagePanel.Focus(); break;
						case MessageType.SuperQuestion: superQuestionBox.Focus(); break;
						case MessageType.Processing: AddProcessingDot(); break;
					}
				}
			}

			/// <summary>
			/// Only hides the bar; the lock stays until MessageAcknowledge.
			/// </summary>
			public void ClearMessages()
			{
				messageType = null;
				messageText = null;
				ShowMessage();
			}

			/// <summary>
			/// Each round sleeps 2 s on a worker thread; the completion runs on the UI thread and
			/// schedules the next round only while the current message is still Processing. The
			/// count runs 0 to 30 dots: on the 31st tick it reaches 31 and goes back to 0.
			/// </summary>
			void AddProcessingDot()
			{
				BackgroundWorker bw = new BackgroundWorker();
				bw.DoWork += (sender, e) =>
				{
					Thread.Sleep(ProcessingDotEveryMillis);
				};
				bw.RunWorkerCompleted += (sender, e) =>
				{
					if (messageType != null && messageType.Value == MessageType.Processing)
					{
						processingNumDots++;
						if (processingNumDots > ProcessingMaxDots) { processingNumDots = 0; }
						ShowMessage();
						AddProcessingDot();
					}
				};
				bw.RunWorkerAsync();
			}

			/// <summary>
			/// Line breaks become spaces because the message label shows a single line, and the
			/// processing dots are appended to the stored text.
			/// </summary>
			void ShowMessage()
			{
				if (messageType == null)
				{
					messagePanel.Visible = false;
				}
				else
				{
					StringBuilder s = new StringBuilder();
					s.Append(messageText);
					for (int i = 0; i < processingNumDots; i++) { s.Append("."); }
					message.Text = s.Replace("\r\n", " ").ToString();
					superQuestionInstruction.Visible = SuperQuestionVisible;
					superQuestionBox.Visible = SuperQuestionVisible;
					ok.Visible = SuperQuestionVisible;
					yes.Visible = YesVisible;
					no.Visible = NoVisible;
					messagePanel.BackColor = MessageTypeColour(messageType.Value);
					messagePanel.Visible = true;
				}
			}

			/// <summary>
			/// A SuperQuestion shows the prompt, text box, OK and No; a Question shows Yes and No;
			/// Info, Error and Processing show no buttons.
			/// </summary>
			bool SuperQuestionVisible { get { return messageType != null && messageType.Value == MessageType.SuperQuestion; } }
			bool YesVisible { get { return messageType != null && messageType.Value == MessageType.Question; } }
			bool NoVisible { get { return messageType != null && (messageType.Value == MessageType.Question || messageType.Value == MessageType.SuperQuestion); } }

			/// <summary>
			/// Lays the row out left to right from the move handle. Buttons are 85 wide with
			/// 5-pixel gaps, unless Width / numButtons is below 90; then they become 30 wide with
			/// labels hidden. A 784-wide toolbar with 7 buttons gets 112 each and keeps 85; at 500
			/// wide it gets 71 and drops to 30.
			/// </summary>
			public void DoResize()
			{
				Height = RequiredHeight;

				move.Visible = application.IsFullScreen;
				int preButtons = application.IsFullScreen ? move.Right + HorizSpacing : 0;

				title.Left = preButtons;
				path.Left = title.Right + HorizSpacing;

				int buttonWidth = ButtonWidthWithDescription;
				int preButtonsAndButtons = preButtons;
				int numButtons = 0;
				for (int i = 0; i < buttons.Length; i++)
				{
					if (buttons[i].Visible)
					{
						numButtons++;
					}
				}
				if (numButtons > 0)
				{
					int availableButtonWidth = Width / numButtons;
					if (availableButtonWidth < buttonWidth + HorizSpacing) { buttonWidth = ProcessingMaxDots; }
					foreach (SiButton buttonBase in buttons)
					{
						if (buttonBase.Visible)
						{
							buttonBase.HideLabel = buttonWidth == ProcessingMaxDots;
							buttonBase.Width = buttonWidth;
							buttonBase.Left = preButtonsAndButtons;
							preButtonsAndButtons += buttonWidth + HorizSpacing;
						}
					}
				}
				// The warning label takes whatever width is left after the buttons, less a 5-pixel
				// margin.
				warningMessageLabel.Left = preButtonsAndButtons;
				warningMessageLabel.Width = Width - preButtonsAndButtons - HorizSpacing;
				warningMessageLabel.Visible = warningMessage != null;
				if (warningMessage != null)
				{
					warningMessageLabel.BackColor = warningMessage.BackColour;
					warningMessageLabel.ForeColor = warningMessage.ForeColour;
					warningMessageLabel.Text = ShortenTextToFit(warningMessageLabel.Font, warningMessageLabel.Width, warningMessage.Text);
				}

				// The message bar stops short of the 31-pixel log toggle at the right edge.
				messagePanel.Width = Width - preButtons - showPreviousMessages.Width;
				showPreviousMessages.Left = Width - showPreviousMessages.Width;

				// Buttons are placed right to left and the message label gets what remains. For a
				// 700-wide bar with a Question, No goes at 646 and leaves 643; Yes goes at 588 and
				// leaves 588 for the text.
				int qbRight = messagePanel.Width - 2;
				if (NoVisible)
				{
					no.Left = qbRight - no.Width - 2;
					qbRight -= no.Width + HorizSpacing;
				}
				if (YesVisible)
				{
					yes.Left = qbRight - yes.Width - HorizSpacing;
					qbRight -= yes.Width + HorizSpacing;
				}
				if (SuperQuestionVisible)
				{
					ok.Left = qbRight - ok.Width - HorizSpacing;
					qbRight -= ok.Width + HorizSpacing;
				}
				if (SuperQuestionVisible)
				{
					superQuestionBox.Left = qbRight - superQuestionBox.Width - HorizSpacing;
					qbRight -= superQuestionBox.Width + HorizSpacing;
				}
				if (SuperQuestionVisible)
				{
					superQuestionInstruction.Left = qbRight - superQuestionInstruction.Width - HorizSpacing;
					qbRight -= superQuestionInstruction.Width + HorizSpacing;
				}
				message.Width = qbRight;

				previousMessagesTextBox.Width = Width;
			}

			/// <summary>
			/// 83 pixels normally, or 83 + 200 + 5 = 288 while the message log is shown.
			/// </summary>
			public int RequiredHeight
			{
				get
				{
					int height = StandardToolbarHeight;
					if (previousMessagesTextBox.Visible) { height += previousMessagesTextBox.Height + 5; }
					return height;
				}
			}

			/// <summary>
			/// Each toolbar button is reconfigured for the open view on every ConfigureToolbar.
			/// </summary>
			abstract class SiButtonToolbar : SiButton
			{
				Toolbar toolBar;

				public SiButtonToolbar(Toolbar toolBar)
				{
					this.toolBar = toolBar;
				}

				protected Toolbar ToolBar { get { return toolBar; } }

				public abstract void ConfigureToolbarButton(View view);
			}

			class SiButtonToolbarWinAction : SiButtonToolbar
			{
				WinAction action;

				public SiButtonToolbarWinAction(Toolbar toolBar, WinAction action)
					: base(toolBar)
				{
					this.action = action;

					Click += SiButtonWinAction_Click;

					Image = System.Drawing.Image.FromStream(GetResourceStream(WinActionConstants.Image(action)));
					ImageAlign = ContentAlignment.MiddleLeft;
				}

				void SiButtonWinAction_Click(object sender, EventArgs e)
				{
					ToolBar.application.DoAction(action);
				}

				/// <summary>
				/// A button is visible when the open view supports its action, and enabled when the
				/// view also allows it now and nothing is locked. FullScreen is always shown and
				/// enabled.
				/// </summary>
				public override void ConfigureToolbarButton(View view)
				{
					Text = WinActionConstants.Label(action, ToolBar.application, view);
					ShortcutKey = WinActionConstants.ShortcutKey(action);

					switch (action)
					{
						case WinAction.FullScreen: Visible = true; Enabled = true; break;
						case WinAction.Search: Visible = view is ISearchView; Enabled = view is ISearchView && !ToolBar.application.IsLocked; break;
						case WinAction.Refresh: Visible = view is IRefreshView; Enabled = view is IRefreshView && (view as IRefreshView).RefreshEnabled && !ToolBar.application.IsLocked; break;
						case WinAction.Save: Visible = view is ISaveView; Enabled = view is ISaveView && (view as ISaveView).SaveEnabled && !ToolBar.application.IsLocked; break;
						// For a sub-view, the delete view is checked with isOpen false, so only
						// CanShowView is asked and no error is put on the toolbar while the
						// buttons are set up.
						case WinAction.Delete: Visible = view is IDeleteView || view is IDeleteSubView; Enabled = ((view is IDeleteView && (view as IDeleteView).DeleteEnabled) || (view is IDeleteSubView && (view as IDeleteSubView).DeleteEnabled && ToolBar.application.CheckViewForShowOrOpen((view as IDeleteSubView).DeleteView, false))) && !ToolBar.application.IsLocked; break;
					}
				}
			}

			/// <summary>
			/// The menu is registered with the application so DoCloseView closes it when the view
			/// changes, and a click drops it down below the button.
			/// </summary>
			abstract class SiButtonToolbarPullDown : SiButtonToolbar
			{
				protected ContextMenuStrip pullDownMenu;

				public SiButtonToolbarPullDown(Toolbar toolBar, string label)
					: base(toolBar)
				{
					pullDownMenu = new ContextMenuStrip();
					toolBar.application.AddToolStripDropDown(pullDownMenu);

					Click += SiButtonPullDown_Click;

					Text = label;

					Image = System.Drawing.Image.FromStream(GetResourceStream("down.png"));
					ImageAlign = ContentAlignment.MiddleRight;
				}

				void SiButtonPullDown_Click(object sender, EventArgs e)
				{
					pullDownMenu.Show(ToolBar.PointToScreen(new Point(Left, Bottom)));
				}
			}

			class SiButtonToolbarPullDownHelp : SiButtonToolbarPullDown
			{
				public SiButtonToolbarPullDownHelp(Toolbar toolBar) : base(toolBar, "Help") { }

				/// <summary>
				/// Menu items are rebuilt each time: the view's page and the user guide appear only
				/// when their files exist, and the development build adds "Verify Help Files". With
				/// no items the button is hidden.
				/// </summary>
				public override void ConfigureToolbarButton(View view)
				{
					ShortcutKey = WinActionConstants.ShortcutKey(WinAction.Help);
					pullDownMenu.Items.Clear();
					if (File.Exists(ToolBar.application.helpFolder + Path.DirectorySeparatorChar + HelpFileName(view)))
					{
						ToolStripItem viewHelpItem = pullDownMenu.Items.Add(WinActionConstants.Label(WinAction.Help, ToolBar.application, view), System.Drawing.Image.FromStream(GetResourceStream(WinActionConstants.Image(WinAction.Help))));
						viewHelpItem.Click += ViewHelpClick;
					}
					if (File.Exists(ToolBar.application.helpFolder + Path.DirectorySeparatorChar + UserGuideFilename))
					{
						ToolStripItem viewUserGuide = pullDownMenu.Items.Add("User Guide", System.Drawing.Image.FromStream(GetResourceStream("Help.gif")));
						viewUserGuide.Click += UserGuideClick;
					}

					if (ToolBar.application.IsDevelopmentVersion && Directory.Exists(ToolBar.application.helpFolder))
					{
						ToolStripItem verifyHelpFilesItem = pullDownMenu.Items.Add("Verify Help Files", System.Drawing.Image.FromStream(GetResourceStream("Help.gif")));
						verifyHelpFilesItem.Click += VerifyHelpFiles;
					}

					Visible = pullDownMenu.Items.Count > 0;
					Enabled = true;
				}

				void ViewHelpClick(object sender, EventArgs e) { ToolBar.application.DoAction(WinAction.Help); }
				void UserGuideClick(object sender, System.EventArgs e)
				{
					try
					{
						Process.Start(ToolBar.application.helpFolder + Path.DirectorySeparatorChar + UserGuideFilename);
					}
					catch (Exception ex)
					{
						ToolBar.application.LogException(ex);
					}
				}

				/// <summary>
				/// Reports, once each, the help pages expected for registered views (other than
				/// INoViewHelpView) that are not on disk under "Missing", and .html files in the
				/// folder that no view uses, apart from the user guide, under "Not Exist".
				/// </summary>
				void VerifyHelpFiles(object sender, EventArgs e)
				{
					List<string> viewHelpPages = new List<string>();
					List<string> viewHelpPagesNotExist = new List<string>();
					foreach (View view in ToolBar.application.allViews)
					{
						if (!(view is INoViewHelpView) && !viewHelpPages.Contains(HelpFileName(view)))
						{
							if (!File.Exists(ToolBar.application.helpFolder + Path.DirectorySeparatorChar + HelpFileName(view))) { viewHelpPagesNotExist.Add(HelpFileName(view)); }
							viewHelpPages.Add(HelpFileName(view));
						}
					}

					List<string> helpFilesInFolderNotExist = new List<string>();
					foreach (string file in Directory.GetFiles(ToolBar.application.helpFolder, "*.html"))
					{
						string shortFile = Path.GetFileName(file);
						if (shortFile != UserGuideFilename && !viewHelpPages.Contains(shortFile)) { helpFilesInFolderNotExist.Add(shortFile); }
					}

					ToolBar.application.ShowMessage(
						"Missing: " + string.Join(", ", viewHelpPagesNotExist.ToArray()) +
						"     Not Exist: " + string.Join(", ", helpFilesInFolderNotExist.ToArray()));
				}
			}

			class SiButtonToolbarPullDownActions : SiButtonToolbarPullDown
			{
				public SiButtonToolbarPullDownActions(Toolbar toolBar) : base(toolBar, "Actions") { }

				/// <summary>
				/// One menu item per view action, each tagged with its View.Action for the click
				/// handler to find; the button hides when the view has none.
				/// </summary>
				public override void ConfigureToolbarButton(View view)
				{
					pullDownMenu.Items.Clear();
					foreach (View.Action action in view.Actions)
					{
						ToolStripItem item = pullDownMenu.Items.Add(action.Name, System.Drawing.Image.FromStream(GetResourceStream(action.Image)));
						item.Tag = action;
						item.Click += ActionClick;
					}
					Visible = pullDownMenu.Items.Count > 0;
					Enabled = !ToolBar.application.IsLocked;
				}

				void ActionClick(object sender, EventArgs e)
				{
					// Any message is cleared before the action runs.
					if (sender is ToolStripItem && (sender as ToolStripItem).Tag is View.Action)
					{
						View.Action action = (sender as ToolStripItem).Tag as View.Action;

						ToolBar.ClearMessages();
	
						action.ActionDelegate();
					}
				}
			}
		}

		/// <summary>
		/// A modal form for choosing a Windows printer, a serial port or a PDF folder. Controls for
		/// the three types share the same spot, and Configure shows only the ones for the selected
		/// type.
		/// </summary>
		private class PrintDialog : Form
		{
			private const string DirectText = "Fast Print? (Recommended for CBM1000)";
			private const string DribbleText = "Drip Feed?";
			private const string DefaultPDFText = "Please select a folder...";

			RadioButton windows, serial, pdf;
			ComboBox windowPrinter, serialPort;
			System.Windows.Forms.TextBox pdfFilename, percentageFontSize;
			System.Windows.Forms.Button pdfFilenameSelectBtn;
			System.Windows.Forms.Label percentageFontSizeLabel;
			System.Windows.Forms.CheckBox direct, dripfeed;
			System.Windows.Forms.Button ok, cancel;
			WinApplication application;

			/// <summary>
			/// Fills the dialog from the ini PDF folder and then from currentSettings, and returns
			/// new settings on OK or null on Cancel. A null currentSettings starts on Windows with
			/// a scale of 100.
			/// </summary>
			public static ConnectionString SelectPrinter(WinApplication application, string jobName, ConnectionString currentSettings)
			{
				using (PrintDialog pd = new PrintDialog(application, jobName))
				{
					pd.Icon = application.mainForm.Icon;
					pd.pdfFilename.Text = application.GetIniSetting(WinApplication.PDFPrintFolderIniSetting);
					if (string.IsNullOrEmpty(pd.pdfFilename.Text)) { pd.pdfFilename.Text = DefaultPDFText; }
					pd.percentageFontSize.Text = "100";

					if (currentSettings == null)
					{
						pd.windows.Checked = true;
					}
					else
					{
						// Enum.Parse throws if the stored value names no PrintType member.
						PrintType printType = (PrintType)Enum.Parse(typeof(PrintType), currentSettings.GetValue(Base.PrintConnectionStringNames.PrintType.ToString()));
						switch (printType)
						{
							case PrintType.WindowsIndirect:
								pd.windows.Checked = true;
								pd.direct.Checked = false;
								pd.windowPrinter.SelectedItem = currentSettings.GetValue(Base.PrintConnectionStringNames.DestinationID.ToString());
								break;
							case PrintType.WindowsDirect:
								pd.windows.Checked = true;
								pd.direct.Checked = true;
								pd.windowPrinter.SelectedItem = currentSettings.GetValue(Base.PrintConnectionStringNames.DestinationID.ToString());
								break;
							case PrintType.Serial:
								pd.serial.Checked = true;
								foreach (COMPort cp in pd.serialPort.Items)
								{
									if (cp.PortName == currentSettings.GetValue(Base.PrintConnectionStringNames.DestinationID.ToString()))
									{
										pd.serialPort.SelectedItem = cp;
										break;
									}
								}
								pd.dripfeed.Checked = currentSettings.GetValue(Base.PrintConnectionStringNames.DripFeed.ToString()) == true.ToString();
								break;
							case PrintType.PDF:
								pd.pdf.Checked = true; pd.pdfFilename.Text = currentSettings.GetValue(Base.PrintConnectionStringNames.DestinationID.ToString());
								break;
						}
						// A stored scale replaces the default of 100 only when it is non-empty.
						if (!string.IsNullOrEmpty(currentSettings.GetValue(Base.PrintConnectionStringNames.WindowsIndirectPercentageFontSize.ToString())))
						{
							pd.percentageFontSize.Text = currentSettings.GetValue(Base.PrintConnectionStringNames.WindowsIndirectPercentageFontSize.ToString());
						}
					}
					// Run after the fields are filled so visibility and the OK button match the
					// restored type.
					pd.Configure();

					if (pd.ShowDialog(application.mainForm) == DialogResult.OK)
					{
						PrintType printType = pd.SelectedPrintType();

						// Keys written depend on the type. Indirect Windows gets printer and
						// scale, direct Windows the printer only, serial the port plus DripFeed
						// "True" when ticked, and PDF the folder and scale, with the folder also
						// saved to the ini as the next default.
						ConnectionString cs = new ConnectionString();
						cs.Add(Base.PrintConnectionStringNames.PrintType.ToString(), printType.ToString());
						switch (printType)
						{
							case PrintType.WindowsIndirect:
								cs.Add(Base.PrintConnectionStringNames.DestinationID.ToString(), pd.windowPrinter.SelectedItem.ToString());
								cs.Add(Base.PrintConnectionStringNames.WindowsIndirectPercentageFontSize.ToString(), pd.percentageFontSize.Text.ToString());
								break;
							case PrintType.WindowsDirect:
								cs.Add(Base.PrintConnectionStringNames.DestinationID.ToString(), pd.windowPrinter.SelectedItem.ToString());
								break;
							case PrintType.Serial:
								cs.Add(Base.PrintConnectionStringNames.DestinationID.ToString(), (pd.serialPort.SelectedItem as COMPort).PortName);
								if (pd.dripfeed.Checked) { cs.Add(Base.PrintConnectionStringNames.DripFeed.ToString(), true.ToString()); }
								break;
							case PrintType.PDF:
								cs.Add(Base.PrintConnectionStringNames.DestinationID.ToString(), pd.pdfFilename.Text);
								cs.Add(Base.PrintConnectionStringNames.WindowsIndirectPercentageFontSize.ToString(), pd.percentageFontSize.Text.ToString());
								application.WriteIniSetting(WinApplication.PDFPrintFolderIniSetting, pd.pdfFilename.Text);
								break;
						}
						return cs;
					}

					return null;
				}
			}

			/// <summary>
			/// Builds the controls and lists the installed printers with the system default
			/// selected. A failure listing printers is only logged, which leaves the list empty and
			/// OK disabled for the Windows types.
			/// </summary>
			public PrintDialog(WinApplication application, string jobName)
			{
				this.application = application;

				ClientSize = new Size(526, 87);
				FormBorderStyle = FormBorderStyle.FixedSingle;
				MaximizeBox = false;
				MinimizeBox = false;
				Text = "Select Printer - " + jobName;

				windows = new RadioButton(); windows.AutoSize = true;
				windows.Location = new Point(12, 12);
				windows.Text = "Windows";
				windows.CheckedChanged += windows_CheckedChanged;
				Controls.Add(windows);

				serial = new RadioButton(); serial.AutoSize = true;
				serial.Location = new Point(12, 35);
				serial.Text = "Serial";
				serial.CheckedChanged += serial_CheckedChanged;
				Controls.Add(serial);

				pdf = new RadioButton(); pdf.AutoSize = true;
				pdf.Location = new Point(12, 58);
				pdf.Text = "PDF";
				pdf.CheckedChanged += pdf_CheckedChanged;
				Controls.Add(pdf);

				windowPrinter = new ComboBox(); windowPrinter.DropDownStyle = ComboBoxStyle.DropDownList; windowPrinter.FormattingEnabled = true;
				windowPrinter.Location = new Point(103, 9); windowPrinter.Size = new Size(411, 21);
				windowPrinter.SelectedValueChanged += windowPrinter_SelectedValueChanged;
				Controls.Add(windowPrinter);

				serialPort = new ComboBox(); serialPort.DropDownStyle = ComboBoxStyle.DropDownList; serialPort.FormattingEnabled = true;
				serialPort.Location = new Point(103, 9); serialPort.Size = new Size(411, 21);
				serialPort.SelectedValueChanged += serialPort_SelectedValueChanged;
				Controls.Add(serialPort);

				pdfFilename = new System.Windows.Forms.TextBox();
				pdfFilename.BorderStyle = BorderStyle.FixedSingle;
				pdfFilename.Enabled = false;
				pdfFilename.Location = new Point(103, 9); pdfFilename.Size = new Size(389, 20);
				Controls.Add(pdfFilename);

				pdfFilenameSelectBtn = new System.Windows.Forms.Button();
				pdfFilenameSelectBtn.Location = new Point(492, 8); pdfFilenameSelectBtn.Size = new Size(24, 22);
				pdfFilenameSelectBtn.Text = "...";
				pdfFilenameSelectBtn.Click += pdfFilenameSelectBtn_Click;
				Controls.Add(pdfFilenameSelectBtn);

				percentageFontSize = new System.Windows.Forms.TextBox();
				percentageFontSize.BorderStyle = BorderStyle.FixedSingle;
				percentageFontSize.Location = new Point(103, 32); percentageFontSize.Size = new Size(45, 20); percentageFontSize.TextAlign = HorizontalAlignment.Right;
				percentageFontSize.TextChanged += new EventHandler(percentageFontSize_TextChanged);
				Controls.Add(percentageFontSize);

				percentageFontSizeLabel = new System.Windows.Forms.Label();
				percentageFontSizeLabel.AutoSize = true;
				percentageFontSizeLabel.Location = new Point(150, 35);
				percentageFontSizeLabel.Text = "% Scale";
				Controls.Add(percentageFontSizeLabel);

				direct = new System.Windows.Forms.CheckBox(); direct.AutoSize = true;
				direct.Location = new Point(103, 66);
				direct.Text = DirectText;
				direct.CheckedChanged += direct_CheckedChanged;
				Controls.Add(direct);

				dripfeed = new System.Windows.Forms.CheckBox(); dripfeed.AutoSize = true;
				dripfeed.Location = new Point(103, 65);
				dripfeed.Text = DribbleText;
				Controls.Add(dripfeed);

				ok = new System.Windows.Forms.Button();
				ok.DialogResult = DialogResult.OK;
				ok.Location = new Point(360, 58); ok.Size = new Size(75, 23);
				ok.Text = "OK";
				Controls.Add(ok);

				cancel = new System.Windows.Forms.Button();
				cancel.DialogResult = DialogResult.Cancel;
				cancel.Location = new Point(441, 58); cancel.Size = new Size(75, 23);
				cancel.Text = "Cancel";
				Controls.Add(cancel);

				// The serial list comes from COMPortSerial; only its PortName is stored and
				// matched later.
				windowPrinter.Items.Clear();
				try
				{
					foreach (string printerName in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
					{
						windowPrinter.Items.Add(printerName);
					}
					windowPrinter.SelectedItem = new System.Drawing.Printing.PrinterSettings().PrinterName;
				}
				catch (Exception e) { application.LogExceptionNonVocal(e); }
				serialPort.Items.Clear();
				foreach (COMPort port in COMPortSerial.GetPortsSerial(application)) { serialPort.Items.Add(port); }
				Configure();
			}

			/// <summary>
			/// Starts from indirect Windows; later checks override, so serial or PDF win over the
			/// Direct tick, which only counts while Windows is selected.
			/// </summary>
			private PrintType SelectedPrintType()
			{
				PrintType printType = PrintType.WindowsIndirect;
				if (windows.Checked && direct.Checked) { printType = PrintType.WindowsDirect; }
				if (serial.Checked) { printType = PrintType.Serial; }
				if (pdf.Checked) { printType = PrintType.PDF; }
				return printType;
			}

			/// <summary>
			/// Called on every radio or Direct change; it also sets drip feed to ticked and
			/// disabled each time.
			/// </summary>
			private void Configure()
			{
				PrintType selectedPrintType = SelectedPrintType();
				windowPrinter.Visible = selectedPrintType == PrintType.WindowsIndirect || selectedPrintType == PrintType.WindowsDirect;
				direct.Visible = selectedPrintType == PrintType.WindowsIndirect || selectedPrintType == PrintType.WindowsDirect;
				serialPort.Visible = selectedPrintType == PrintType.Serial;
				percentageFontSize.Visible = selectedPrintType == PrintType.WindowsIndirect || selectedPrintType == PrintType.PDF;
				percentageFontSizeLabel.Visible = selectedPrintType == PrintType.WindowsIndirect || selectedPrintType == PrintType.PDF;
				dripfeed.Visible = selectedPrintType == PrintType.Serial;
				dripfeed.Enabled = false;
				dripfeed.Checked = true;
				pdfFilename.Visible = selectedPrintType == PrintType.PDF;
				pdfFilenameSelectBtn.Visible = selectedPrintType == PrintType.PDF;
				EnableOKButton();
			}

			/// <summary>
			/// OK needs a selected printer or port. Indirect Windows and PDF also need a numeric
			/// scale, so "abc" disables OK, and PDF needs a real folder rather than the placeholder
			/// text.
			/// </summary>
			private void EnableOKButton()
			{
				bool enabled = false;
				switch (SelectedPrintType())
				{
					case PrintType.WindowsIndirect: enabled = windowPrinter.SelectedIndex >= 0 && CommonFunctions.IsDouble(percentageFontSize.Text); break;
					case PrintType.WindowsDirect: enabled = windowPrinter.SelectedIndex >= 0; break;
					case PrintType.Serial: enabled = serialPort.SelectedIndex >= 0; break;
					case PrintType.PDF: enabled = !string.IsNullOrEmpty(pdfFilename.Text) && pdfFilename.Text != DefaultPDFText && CommonFunctions.IsDouble(percentageFontSize.Text); break;
					default: throw new ApplicationException("Unknown print type: " + SelectedPrintType().ToString());
				}
				ok.Enabled = enabled;
			}

			void windows_CheckedChanged(object sender, EventArgs e) { Configure(); }
			void serial_CheckedChanged(object sender, EventArgs e) { Configure(); }
			void pdf_CheckedChanged(object sender, EventArgs e) { Configure(); }
			void percentageFontSize_TextChanged(object sender, EventArgs e) { EnableOKButton(); }
			void direct_CheckedChanged(object sender, EventArgs e) { Configure(); }

			/// <summary>
			/// The folder box is read-only, so this picker is the only way to change it; OK is
			/// rechecked afterwards.
			/// </summary>
			void pdfFilenameSelectBtn_Click(object sender, EventArgs e)
			{
				using (FolderBrowserDialog fileDialog = new FolderBrowserDialog())
				{
					if (fileDialog.ShowDialog() == DialogResult.OK)
					{
						pdfFilename.Text = fileDialog.SelectedPath;
					}
				}
				EnableOKButton();
			}

			void windowPrinter_SelectedValueChanged(object sender, EventArgs e) { EnableOKButton(); }
			void serialPort_SelectedValueChanged(object sender, EventArgs e) { EnableOKButton(); }
		}

		/// <summary>
		/// Shows the printer dialog over the main form; null means the user cancelled.
		/// </summary>
		public ConnectionString SelectPrinter(string jobName, ConnectionString currentSettings)
		{
			return PrintDialog.SelectPrinter(this, jobName, currentSettings);
		}

		#endregion

		#region Views

		/// <summary>
		/// Opened on the first activation of the main form.
		/// </summary>
		public abstract View StartView { get; }

		/// <summary>
		/// Filled by AddView; used by VerifyHelpFiles and to dispose every view panel at exit.
		/// </summary>
		List<View> allViews = new List<View>();
		View currentOpenView;
		public View CurrentOpenView { get { return currentOpenView; } }

		/// <summary>
		/// A view must pass CanShowView. When opening, it must also give no error from
		/// CanOpenViewError; a non-empty error goes to the toolbar and the result is false.
		/// </summary>
		public virtual bool CheckViewForShowOrOpen(View view, bool isOpen)
		{
			bool showView = view.CanShowView();
			if (showView)
			{
				if (isOpen)
				{
					string errorText = view.CanOpenViewError();
					if (!string.IsNullOrEmpty(errorText))
					{
						ShowError(errorText);
						showView = false;
					}
				}
			}
			return showView;
		}

		/// <summary>
		/// Returns true when closing is blocked or waits on a question, so the caller should
		/// cancel, and false when it can go ahead now. While locked, a MessageBox shows the lock
		/// reason. With no closing question the delegate runs at once, except on application exit,
		/// where the form closes by itself.
		/// </summary>
		bool CloseCurrentViewWithQuestion(bool isExitApplication, YesOrNoDelegate actualCloseDelegate)
		{
			string closingQuestion = null;
			if (CurrentOpenView != null) { closingQuestion = CurrentOpenView.CloseViewQuestion; }
			if (isLocked)
			{
				MessageBox.Show(lockedMessage, Name, MessageBoxButtons.OK, MessageBoxIcon.Information);
				return true;
			}
			else
			{
				if (!string.IsNullOrEmpty(closingQuestion))
				{
					ShowQuestion(closingQuestion, actualCloseDelegate);
					return true;
				}
				else
				{
					if (!isExitApplication) { actualCloseDelegate(); }
					return false;
				}
			}
		}

		/// <summary>
		/// Follows OpenChildViewAuto from the requested view down until a view returns null, and
		/// opens that deepest view. Each automatic child must have the previous view as its parent.
		/// If any view in the chain fails its check, nothing opens and the current view stays. Only
		/// the old view's panel is removed here; its own DoCloseView is not called.
		/// </summary>
		public void OpenView(View viewWantToOpen)
		{
			bool problemForDownStreamOpen = false;
			View newView = viewWantToOpen;
			while (!problemForDownStreamOpen)
			{
				if (!CheckViewForShowOrOpen(newView, true))
				{
					newView = null;
					problemForDownStreamOpen = true;
				}
				else
				{
					View downStreamView = newView.OpenChildViewAuto();
					if (downStreamView == null) { problemForDownStreamOpen = true; }
					else
					{
						if (downStreamView.ParentView != newView)
						{
							throw new InvalidOperationException("Can only open a child view in this way!");
						}
						newView = downStreamView;
					}
				}
			}
			if (newView != null)
			{
				if (CurrentOpenView != null)
				{
					DoCloseView(CurrentOpenView);
				}
				DoOpenView(newView, false);
			}
		}

		/// <summary>
		/// The root view, which has no parent, cannot be closed this way.
		/// </summary>
		public void CloseView()
		{
			if (CurrentOpenView.ParentView != null)
			{
				bool isExitApplication = false;
				CloseCurrentViewWithQuestion(isExitApplication, delegate
				{
					// CurrentOpenView is still the closing view until DoOpenView replaces it, so
					// these three lines refer to it in that order.
					DoCloseView(CurrentOpenView);
					CurrentOpenView.DoCloseView();
					DoOpenParentView(CurrentOpenView.ParentView);
				});
			}
		}

		/// <summary>
		/// Closes views upward until one implements IHomeView, which may be the current view
		/// itself; that view is not closed but reopened through DoOpenParentView, which refreshes
		/// its data.
		/// </summary>
		void GoHome()
		{
			CloseCurrentViewWithQuestion(false, delegate
			{
				DoCloseView(CurrentOpenView);
				View newCurrentOpenView = CurrentOpenView;
				while (!(newCurrentOpenView is IHomeView))
				{
					newCurrentOpenView.DoCloseView();
					newCurrentOpenView = newCurrentOpenView.ParentView;
				}
				DoOpenParentView(newCurrentOpenView);
			});
		}

		/// <summary>
		/// The target's cached data is cleared and reloaded first. The walk then moves up while a
		/// view's data has been deleted or the view asks to pass through to its parent, and opens
		/// the first view that stays; if none stays, nothing opens.
		/// </summary>
		void DoOpenParentView(View viewWantToOpen)
		{
			viewWantToOpen.DataTableCacheClear();
			viewWantToOpen.DataTableCacheRefresh();
			View newView = viewWantToOpen;
			while (newView != null && (!newView.OpenViewCheckDataNotDeleted() || newView.OpenParentViewAuto())) { newView = newView.ParentView; }
			if (newView != null) { DoOpenView(newView, true); }
		}

		/// <summary>
		/// Both depend on currentOpenView, so this must run after it changes.
		/// </summary>
		public void RefreshNavigationPanelAndToolbar()
		{
			navigationPanel.ShowActions();
			toolbar.ConfigureToolbar();
		}

		#endregion

		#region Locking

		/// <summary>
		/// Set by StartMessage for locking messages and shown by CloseCurrentViewWithQuestion while
		/// locked.
		/// </summary>
		string lockedMessage;

		internal bool IsLocked { get { return isLocked; } }

		/// <summary>
		/// The view redraws its controls for the new lock state inside RedrawSmoothly, then the
		/// navigation panel and toolbar are rebuilt so their Enabled states follow; a view must be
		/// open.
		/// </summary>
		void LockOrUnlockControls()
		{
			CurrentOpenView.RedrawSmoothly(delegate
			{
				CurrentOpenView.LockOrUnlockControls(isLocked);
				RefreshNavigationPanelAndToolbar();
			});
		}

		#endregion

		#region Full Screen

		/// <summary>
		/// The title is refreshed first (empty in full screen), then the toolbar, which shows the
		/// move handle, then the view is told, and ResizeAll moves everything last.
		/// </summary>
		void ToggleFullScreen()
		{
			fullScreen = !fullScreen;
			RefreshTitle();
			RefreshNavigationPanelAndToolbar();
			if (CurrentOpenView != null) { CurrentOpenView.ChangeFullScreen(); }
			ResizeAll();
		}

		public bool IsFullScreen { get { return fullScreen; } }

		bool fullScreen = false;

		#endregion

		#region Open and Close

		/// <summary>
		/// currentOpenView is set first because the title, toolbar and navigation read it. The
		/// panel stays hidden while it is added, scrolled to the top and laid out, and is shown
		/// only after DoOpenView and the resize, with IsOpening true throughout; focus moves last,
		/// once it is visible.
		/// </summary>
		void DoOpenView(View view, bool closingChildView)
		{
			currentOpenView = view; view.IsOpening = true;
			view.DoDelayedBuildIfNeeded();
			view.ViewPanel.Visible = false;
			mainForm.Controls.Add(view.ViewPanel);
			// to put it in the right scroll position
			view.ViewPanel.VerticalScroll.Value = 0;
			RefreshTitle();
			RefreshNavigationPanelAndToolbar();
			view.DoOpenView(closingChildView);
			ResizeViewAndControls();
			view.IsOpening = false; view.ViewPanel.Visible = true;
			view.SetFocusFirstControl();
		}

		/// <summary>
		/// Removes the current view's panel and closes every registered pull-down menu so none
		/// stays open over the next view.
		/// </summary>
		void DoCloseView(View view)
		{
			mainForm.Controls.Remove(CurrentOpenView.ViewPanel);
			foreach (ToolStripDropDown dropDown in toolStripDropDowns) { dropDown.Close(); }
		}

		#endregion

		#region Messages

		public void ClearMessages()
		{
			toolbar.ClearMessages();
		}

		/// <summary>
		/// Set by the exit delegate so the FormClosing raised by the following Application.Exit
		/// skips asking again.
		/// </summary>
		bool justSaidYesToExitQuestion;

		/// <summary>
		/// Unlocks, hides the bar, redraws controls unlocked and refocuses the view. Yes, No and
		/// the end of a background process all come here.
		/// </summary>
		void MessageAcknowledge()
		{
			isLocked = false;
			ClearMessages();
			LockOrUnlockControls();
			CurrentOpenView.SetFocusFirstControl();
		}

		public void ShowMessage(string message)
		{
			toolbar.StartMessage(Toolbar.MessageType.Info, message);
		}

		public void ShowError(string message)
		{
			toolbar.StartMessage(Toolbar.MessageType.Error, message);
		}

		public void ShowQuestion(string question, YesOrNoDelegate yesDelegate, YesOrNoDelegate noDelegate = null)
		{
			toolbar.StartMessage(Toolbar.MessageType.Question, question, yesDelegate, noDelegate);
		}

		/// <summary>
		/// The user must type YES and press Return or OK; N or No declines.
		/// </summary>
		public void ShowSuperQuestion(string question, YesOrNoDelegate yesDelegate, YesOrNoDelegate noDelegate = null)
		{
			toolbar.StartMessage(Toolbar.MessageType.SuperQuestion, question, yesDelegate, noDelegate);
		}

		public delegate void YesOrNoDelegate();

		#endregion

		#region Background Process

		public delegate void WorkerDelegate();
		public delegate void WorkerSuccessDelegate();
		public delegate void WorkerFailedDelegate(Exception e);

		BackgroundWorker backgroundWorker;
		volatile bool isLocked;
		/// <summary>
		/// Shows a Processing message, which locks the application, and runs workerDelegate off the
		/// UI thread, so it must not touch controls directly. Any exception it throws is kept and
		/// passed to failedDelegate after completion, which runs on the UI thread, unlocks first
		/// and then calls success or failure.
		/// </summary>
		public void BackgroundProcess(string processName, WorkerDelegate workerDelegate, WorkerSuccessDelegate successDelegate, WorkerFailedDelegate failedDelegate)
		{
			backgroundWorker = new BackgroundWorker();
			toolbar.StartMessage(Toolbar.MessageType.Processing, processName);
			Exception exception = null;
			backgroundWorker.DoWork += (sender, e) => { try { workerDelegate(); } catch (Exception ex) { exception = ex; } };
			backgroundWorker.RunWorkerCompleted += (sender, e) =>
			{
				backgroundWorker = null;
				MessageAcknowledge();
				if (exception == null) { if (successDelegate != null) { successDelegate(); } }
				else { if (failedDelegate != null) { failedDelegate(exception); } }
			};
			backgroundWorker.RunWorkerAsync();
		}

		#endregion

		#region Business

		public bool IsExiting()
		{
			return isExiting;
		}

		public bool IsHavingTerminalException()
		{
			return havingTerminalException;
		}

		#endregion

		#region Drawing

		/// <summary>
		/// Outside full screen the title reads, for example, "Search - " then Name then " from
		/// GaldaVio"; the view part is left out before any view opens.
		/// </summary>
		void RefreshTitle()
		{
			if (fullScreen) { mainForm.Text = string.Empty; }
			else
			{
				StringBuilder title = new StringBuilder();
				if (CurrentOpenView != null) { title.Append(CurrentOpenView.GetName()); title.Append(" - "); }
				title.Append(Name);
				title.Append(" from ");
				title.Append("GaldaVio");
				mainForm.Text = title.ToString();
			}
		}

		/// <summary>
		/// Allows 9 pixels of padding. Once the text is too wide, the width of "..." is reserved
		/// and characters are dropped from the end until it fits, then "..." is added. Text that
		/// already fits comes back as is, and empty text stays empty.
		/// </summary>
		internal static string ShortenTextToFit(Font font, int width, string text)
		{
			float widthLeft = width - 9;
			bool shortened = false;
			string shortenedText = text;
			while (TextRenderer.MeasureText(shortenedText, font).Width > widthLeft && shortenedText.Length > 0)
			{
				if (!shortened)
				{
					widthLeft -= TextRenderer.MeasureText("...", font).Width;
					shortened = true;
				}
				shortenedText = shortenedText.Substring(0, shortenedText.Length - 1);
			}
			if (shortened) { shortenedText += "..."; }
			return shortenedText;
		}
		#endregion

		bool firstActivationDone;
		bool isExiting = false;
		bool havingTerminalException = false;

		protected WinApplication()
		{
		}

		/// <summary>
		/// Blocks in Application.Run until the form closes. Any exception escaping the loop or
		/// StopApplication is reported as terminal. Afterwards every view from the current one up
		/// to the root gets DoCloseView, and every registered view's panel is disposed.
		/// </summary>
		protected void InitialiseApplication()
		{
			// Registered before any form exists so an unhandled UI-thread exception ends the
			// application through TerminalException.
			System.Windows.Forms.Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);

			// Runs first so the ini, log and help paths are set before anything logs or reads
			// settings.
			CheckUserFilesExist();

			System.Windows.Forms.Application.EnableVisualStyles();
			System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
			mainForm = new Form();
			mainForm.WindowState = FormWindowState.Maximized;
			// The form starts maximised; this size is what it takes when restored.
			mainForm.Size = new Size(800, 600);
			mainForm.AutoScaleMode = AutoScaleMode.Font;
			mainForm.BackColor = BackColourDisabled;
			mainForm.ForeColor = ForeColourEnabled;
			mainForm.Activated += mainForm_Activated;
			// Under Mono with no window manager the form is never activated; the first showing
			// starts the application then (the handler runs only once).
			mainForm.Shown += mainForm_Activated;
			mainForm.FormClosing += mainForm_FormClosing;
			mainForm.Font = Fonts.Default;
			RefreshTitle();
			mainForm.Icon = new Icon(GetResourceStream("SI.ico"));
			mainForm.Resize += mainForm_Resize;
			AddActionsToControl(mainForm);

			logoPanel = new PictureBox();
			logoPanel.Image = System.Drawing.Image.FromStream(GetResourceStream("si_logo.png"));
			mainForm.Controls.Add(logoPanel);
			copyrightLabel = new System.Windows.Forms.Label();
			copyrightLabel.Text = "v" + Version.ToString() + "\r\n" + CompanyConstants.CopyrightNoticeFull;
			copyrightLabel.Font = Fonts.Copyright;
			copyrightLabel.TextAlign = ContentAlignment.MiddleCenter;
			mainForm.Controls.Add(copyrightLabel);
			navigationPanel = new NavigationPanel(this);
			mainForm.Controls.Add(navigationPanel);

			toolbar = new Toolbar(this);
			mainForm.Controls.Add(toolbar);

			try
			{
				ResizeAll();
				System.Windows.Forms.Application.Run(mainForm);
				StopApplication();
			}
			catch (Exception e) { LogExceptionTerminal(e); }
			isExiting = true;
			for (View view = CurrentOpenView; view != null; view = view.ParentView) { view.DoCloseView(); }
			foreach (View view in allViews)
			{
				if (view.ViewPanel != null)
				{
					view.ViewPanel.Dispose();
				}
			}
		}
		
		/// <summary>
		/// Guarded by firstActivationDone because both Activated and Shown are wired to it and
		/// Activated fires again on every refocus.
		/// </summary>
		void mainForm_Activated(object sender, EventArgs e)
		{
			if (!firstActivationDone)
			{
				firstActivationDone = true;
				StartApplication();
				OpenView(StartView);
			}
		}

		/// <summary>
		/// After a terminal error or a confirmed exit the form closes without asking. Otherwise
		/// closing is cancelled when locked or when the view has a closing question; a Yes then
		/// sets the flag and calls Exit again, which passes through here unasked.
		/// </summary>
		void mainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (!havingTerminalException && !justSaidYesToExitQuestion)
			{
				if (CloseCurrentViewWithQuestion(true, delegate { justSaidYesToExitQuestion = true; isExiting = true; System.Windows.Forms.Application.Exit(); }))
				{
					e.Cancel = true;
					return;
				}
			}
			isExiting = true;
		}

		void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			TerminalException(e.Exception);
		}

		/// <summary>
		/// Logs and shows the error, then sets havingTerminalException before Exit so FormClosing
		/// does not stop the shutdown with questions.
		/// </summary>
		internal void TerminalException(Exception e)
		{
			LogExceptionTerminal(e);
			havingTerminalException = true;
			System.Windows.Forms.Application.Exit();
		}

		#region Extra DropDowns

		/// <summary>
		/// Every pull-down menu registered here is closed whenever a view is closed.
		/// </summary>
		List<ToolStripDropDown> toolStripDropDowns = new List<ToolStripDropDown>();

		internal void AddToolStripDropDown(ToolStripDropDown dropDown)
		{
			toolStripDropDowns.Add(dropDown);
		}

		#endregion

		#region Start and Stop

		internal void AddView(View view) { allViews.Add(view); }

		protected virtual void StartApplication() { }
		protected virtual void StopApplication() { }

		#endregion

		#region INI And Log Files

		string iniFile, logFile;
		public string LogFile { get { return logFile; } }

		/// <summary>
		/// Rewrites the whole file. A line starting with the setting name becomes name=value, or is
		/// removed when value is null; empty lines are dropped, and a setting not found is
		/// appended. Lines are joined with CRLF and no trailing newline, so "A=1\r\n\r\nB=2" with B
		/// set to 3 becomes "A=1\r\nB=3". An IOException is logged.
		/// </summary>
		public void WriteIniSetting(string setting, string value)
		{
			List<string> lines = new List<string>();
			try
			{
				StreamReader sr = new StreamReader(iniFile);
				bool settingFound = false;
				while (!sr.EndOfStream)
				{
					string line = sr.ReadLine();
					if (line.StartsWith(setting))
					{
						if (value != null) { lines.Add(setting + "=" + value); }
						settingFound = true;
					}
					else
					{
						if (line.Length > 0)
						{
							lines.Add(line);
						}
					}
				}
				sr.Close();
				if (!settingFound)
				{
					if (value != null) { lines.Add(setting + "=" + value); }
				}
				StreamWriter sw = new StreamWriter(iniFile, false);
				for (int i = 0; i < lines.Count; i++)
				{
					if (i > 0) { sw.Write("\r\n"); }
					sw.Write(lines[i]);
				}
				sw.Close();
			}
			catch (IOException e) { LogException(e); }
		}

		/// <summary>
		/// Returns whatever follows the name and one more character (the '='), so
		/// "PDFPrintFolder=C:\Out" gives "C:\Out". The last matching line wins, and an absent
		/// setting or an IOException gives "".
		/// </summary>
		public string GetIniSetting(string setting)
		{
			string value = "";
			try
			{
				StreamReader sr = new StreamReader(iniFile);
				while (!sr.EndOfStream)
				{
					string line = sr.ReadLine();
					if (line.StartsWith(setting))
					{
						value = line.Substring(setting.Length + 1);
					}
				}
				sr.Close();
			}
			catch (IOException e) { LogException(e); }
			return value;
		}

		/// <summary>
		/// 2 MiB, that is 2 x 1024 x 1024 bytes.
		/// </summary>
		const int MaxLogFileSize = 2097152;

		string downloadLogFolder, mapImageCacheFolder, helpFolder;

		/// <summary>
		/// Builds GaldaVio\&lt;Name with spaces, hyphens and slashes removed&gt; under the roaming
		/// application-data folder, so "Event Manager" uses "EventManager". The first time that
		/// folder is made, files starting with the name are moved in from the parent
		/// application-data folder.
		/// </summary>
		void CheckUserFilesExist()
		{
			// APPDATA and LOCALAPPDATA are set on Windows only; elsewhere the same folders come from
			// the framework.
			string localApplicationData = Environment.GetEnvironmentVariable("APPDATA") ?? Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			string siLocalApplicationData = localApplicationData + Path.DirectorySeparatorChar + "GaldaVio";
			if (!Directory.Exists(siLocalApplicationData)) { Directory.CreateDirectory(siLocalApplicationData); }
			string nameNoSpaces = Name.Replace(" ", "").Replace("-", "").Replace("/", "");

			string localApplicationDataInner = siLocalApplicationData + Path.DirectorySeparatorChar + nameNoSpaces;
			if (!Directory.Exists(localApplicationDataInner))
			{
				Directory.CreateDirectory(localApplicationDataInner);
				// now copy any old files over
				foreach (string fileToMove in Directory.GetFiles(localApplicationData, nameNoSpaces + "*.*"))
				{
					System.IO.File.Move(fileToMove, localApplicationDataInner + Path.DirectorySeparatorChar + Path.GetFileName(fileToMove));
				}
			}
			iniFile = localApplicationDataInner + Path.DirectorySeparatorChar + nameNoSpaces + ".ini";
			logFile = localApplicationDataInner + Path.DirectorySeparatorChar + nameNoSpaces + "_log.csv";
			downloadLogFolder = localApplicationDataInner + Path.DirectorySeparatorChar + "downloadlogs";
			// Help pages are read from a "help" folder under the current working directory, not
			// from the user's data.
			helpFolder = Environment.CurrentDirectory + Path.DirectorySeparatorChar + "help";

			{
				string localAppDataWithVersion = Environment.GetEnvironmentVariable("LOCALAPPDATA") ?? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				{
					string siAppDataWithVersion = localAppDataWithVersion + Path.DirectorySeparatorChar + "GaldaVio";
					if (!Directory.Exists(siAppDataWithVersion)) { Directory.CreateDirectory(siAppDataWithVersion); }
					mapImageCacheFolder = siAppDataWithVersion + Path.DirectorySeparatorChar + "MapImageCache";
				}
			}

			try
			{
				// A log over 2 MiB is renamed to the first free _log1.csv, _log2.csv and so on, so
				// a fresh log starts; any error here is ignored so startup carries on.
				if (File.Exists(logFile) && new FileInfo(logFile).Length > MaxLogFileSize)
				{
					int i = 0; string logFileBackup;
					do { i++; logFileBackup = localApplicationDataInner + Path.DirectorySeparatorChar + nameNoSpaces + "_log" + i.ToString() + ".csv"; } while (File.Exists(logFileBackup));
					File.Move(logFile, logFileBackup);
				}
			}
			catch (System.Exception)
			{
			}
			// Empty files are created so later reads and appends find them.
			if (!File.Exists(iniFile)) { using (File.Create(iniFile)) { } }
			if (!File.Exists(logFile)) { using (File.Create(logFile)) { } }
			if (!Directory.Exists(downloadLogFolder)) { Directory.CreateDirectory(downloadLogFolder); }

			{
				// This local name hides the field and points at a help folder inside the user's
				// data, which is deleted; the field still points to the working-directory help.
				string helpFolder = localApplicationDataInner + Path.DirectorySeparatorChar + "help";
				if (Directory.Exists(helpFolder)) { Directory.Delete(helpFolder, true); }
			}
		}

		#endregion

		/// <summary>
		/// Appends each download to a per-day file such as downloadlogs\20240131.log as one line.
		/// The serialised XML is split on CR and LF with empty parts removed, the first line is
		/// left out, the standard xsd and xsi namespace attributes are removed from the second, and
		/// the rest is joined with no separators. Failures are only logged silently.
		/// </summary>
		internal void LogDownload(IDownloadData downloadData)
		{
			string logFile = downloadLogFolder + Path.DirectorySeparatorChar + DateTime.Today.ToString("yyyyMMdd") + ".log";
			try
			{
				using (StreamWriter sw = System.IO.File.AppendText(logFile))
				{
					string downloadXml = XDownloadData.SerialiseDownload(downloadData);
					string[] lines = downloadXml.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
					sw.Write(lines[1].Replace(" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", string.Empty).Replace(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", string.Empty));
					for (int i = 2; i < lines.Length; i++) { sw.Write(lines[i]); }
					sw.WriteLine();
				}
			}
			catch (Exception e)
			{
				LogExceptionNonVocal(e);
			}
		}

		public override bool PrintBordersOverride
		{
			get
			{
				// Only development builds read the ini override, where "true" in any case turns it
				// on; other builds use the base value.
				if (IsDevelopmentVersion) { return GetIniSetting(PrintBordersOverrideIniFileSetting).ToLower() == "true"; }
				else { return base.PrintBordersOverride; }
			}
		}

		public override bool AutoLaunchPDF { get { return true; } }

		/// <summary>
		/// Sends output to PDF in the ini's saved folder, or the temp folder when none is saved; no
		/// scale key is added.
		/// </summary>
		public ConnectionString ForcePrintPDFConnectionString()
		{
			string fileName = GetIniSetting(PDFPrintFolderIniSetting);
			if (string.IsNullOrEmpty(fileName)) { fileName = Path.GetTempPath(); }
			ConnectionString cs = new ConnectionString();
			cs.Add(Base.PrintConnectionStringNames.PrintType.ToString(), PrintType.PDF.ToString());
			cs.Add(Base.PrintConnectionStringNames.DestinationID.ToString(), fileName);
			return cs;
		}

		/// <summary>
		/// The action writes the embedded resource to the temp folder and opens it with the program
		/// the system links to its file type; errors are logged.
		/// </summary>
		public View.Action ShowSampleFile(string resourceName, string actionName = "Sample File")
		{
			return new View.Action(actionName, "Help.gif", delegate
						{
							try
							{
								string tempFile = Path.GetTempPath() + Path.DirectorySeparatorChar + resourceName;
								SaveEmbeddedResource(resourceName, tempFile);
								System.Diagnostics.Process.Start(tempFile);
							}
							catch (Exception e) { LogException(e); }
						});
		}

		/// <summary>
		/// The save filter is built from the resource's extension, so "layout.xsd" gives
		/// ".xsd|*.xsd"; the message shows only when the user confirms a file.
		/// </summary>
		public void SaveEmbeddedResourceAs(string resourceName, string savedMessage)
		{
			try
			{
				using (FileDialog saveTemplateDialog = new SaveFileDialog())
				{
					saveTemplateDialog.FileName = resourceName;
					string extension = System.IO.Path.GetExtension(resourceName);
					saveTemplateDialog.Filter = extension + "|*" + extension;
					if (saveTemplateDialog.ShowDialog() == DialogResult.OK)
					{
						SaveEmbeddedResource(resourceName, saveTemplateDialog.FileName);
						ShowMessage(savedMessage);
					}
				}
			}
			catch (Exception e) { LogException(e); }
		}

		public View.Action SaveSampleFile(string resourceName, string actionName = "Schema")
		{
			return new View.Action(actionName, "Write.gif", delegate
						{
							SaveEmbeddedResourceAs(resourceName, actionName + " written.");
						});
		}

		MapDrawHelper mapDrawHelper;
		/// <summary>
		/// Created on first use with the map image cache folder set by CheckUserFilesExist.
		/// </summary>
		public MapDrawHelper MapDrawHelper { get { if (mapDrawHelper == null) { mapDrawHelper = new MapDrawHelper(mapImageCacheFolder); } return mapDrawHelper; } }

		/// <summary>
		/// Opens the open view's help page, with spaces as %20 and an optional #id anchor, in the
		/// browser registered for http in the user's settings; nothing happens when the page is
		/// missing. Registry or launch failures are logged.
		/// </summary>
		public void LaunchHelp(string id = null)
		{
			string htmlFile = helpFolder + Path.DirectorySeparatorChar + HelpFileName(CurrentOpenView);
			if (File.Exists(htmlFile))
			{
				string url = "file:///" + htmlFile.Replace(" ", "%20");
				if (!string.IsNullOrEmpty(id)) { url = url + "#" + id; }
				try
				{
					using (RegistryKey userChoiceKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
					{
						string progId = userChoiceKey.GetValue("ProgId").ToString();

						using (RegistryKey shellKey = Registry.ClassesRoot.OpenSubKey(progId + @"\shell\open\command"))
						{
							// The command text is lower-cased with quotes removed. When it carries
							// arguments, it is cut just after the last ".exe", so c:\apps\web.exe
							// --flag %1 becomes c:\apps\web.exe.
							string browserPath = shellKey.GetValue(null).ToString().ToLower().Replace("\"", "");
							if (!browserPath.EndsWith(".exe"))
							{
								browserPath = browserPath.Substring(0, browserPath.LastIndexOf(".exe") + 4);
							}

							Process.Start(browserPath, url);
						}
					}
				}
				catch (Exception e)
				{
					LogException(e);
				}
			}
		}

		/// <summary>
		/// Uses the view's type name in lower case with any generic arity suffix removed, so a type
		/// named ListView`1 maps to "listview.html".
		/// </summary>
		private static string HelpFileName(View view)
		{
			string helpPage = view.GetType().Name.ToLower();
			if (helpPage.Contains("`")) { helpPage = helpPage.Substring(0, helpPage.IndexOf("`")); }
			return helpPage + ".html";
		}

		protected virtual string ToolbarDefaultSubtitle { get { return string.Empty; } }

		#region PD/Process

		/// <summary>
		/// A non-client left-button press on the caption makes the system start moving the window.
		/// </summary>
		const int WM_NCLBUTTONDOWN = 0xA1;
		const int HT_CAPTION = 0x2;

		[DllImportAttribute("user32.dll")]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);
		[DllImportAttribute("user32.dll")]
		private static extern bool ReleaseCapture();

		/// <summary>
		/// Releasing capture first lets the system take the mouse, so the drag moves the window as
		/// if its title bar had been pressed; this is how the full-screen move handle works.
		/// </summary>
		internal static void Drag(IntPtr handle)
		{
			ReleaseCapture();
			SendMessage(handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
		}

		#endregion
	}
}
