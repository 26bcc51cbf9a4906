/*
 * The base for each screen: a View is the outermost LayoutBase, registers with its WinApplication
 * on construction, and builds its controls lazily in DoDelayedBuildIfNeeded. DoOpenView empties
 * the data cache and redisplays data, and DoCloseView cancels pending timers and empties the
 * cache. Data tables loaded for a view sit in a per-view cache, and lookups search that cache up
 * the parent chain. Transactions refresh the whole chain from the root down. View<T1, T2, T3> adds
 * a typed application, a typed cache accessor and transaction helpers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using GaldaVio.Data;
using GaldaVio.Base;
using System.ComponentModel;
using System.Threading;
using System.Management;

namespace GaldaVio.WinBase
{
	public abstract class View : LayoutBase
	{
		public View(WinApplication application, View parentView, bool horizontalFlow = false)
			: base(horizontalFlow)
		{
			this.application = application;
			this.parentView = parentView;
			// The view is handed to the application as soon as it is constructed, before any of
			// its controls exist.
			application.AddView(this);
		}

		const string NoControlsText = "Choose one of the options on the menu...";

		WinApplication application;
		View parentView;
		bool isOpening;
		bool isRedrawingSmoothly;

		public WinApplication Application
		{
			get
			{
				return application;
			}
		}

		public View ParentView
		{
			get
			{
				return parentView;
			}
		}

		internal override View ContainingView
		{
			get
			{
				return this;
			}
		}

		protected override int TopMargin
		{
			get
			{
				return 5;
			}
		}

		protected override int BottomMargin
		{
			get
			{
				return 15;
			}
		}

		protected override int LeftMargin
		{
			get
			{
				return 0;
			}
		}

		protected override int RightMargin
		{
			get
			{
				return 20;
			}
		}



		public class Action
		{
			public Action(string name, string image, ActionDelegate actionDelegate)
			{
				this.name = name;
				this.image = image;
				this.actionDelegate = actionDelegate;
			}

			string name;
			public string Name
			{
				get
				{
					return name;
				}
			}

			string image;
			public string Image
			{
				get
				{
					return image;
				}
			}

			ActionDelegate actionDelegate;
			public ActionDelegate ActionDelegate
			{
				get
				{
					return actionDelegate;
				}
			}
		}

		/// <summary>
		/// These fields are static and readonly, so every view reuses the same three navigation
		/// entries.
		/// </summary>
		readonly static WinApplication.NavigationPanelAction HomeAction = new WinApplication.NavigationPanelAction(WinAction.Home);
		readonly static WinApplication.NavigationPanelAction UpAction = new WinApplication.NavigationPanelAction(WinAction.Up);
		readonly static WinApplication.NavigationPanelAction ExitAction = new WinApplication.NavigationPanelAction(WinAction.Exit);

		List<View> navigationItems = new List<View>();

		protected void AddToNavigationPanel(View subView)
		{
			navigationItems.Add(subView);
		}

		internal bool ContainsBrowseFolderControl
		{
			get
			{
				foreach (var control in Controls)
				{
					if (control is TextBoxBrowseDirectory)
						return true;
				}
				return false;
			}
		}

		internal void LockOrUnlockControls(bool locked)
		{
			foreach (var control in Controls)
			{
				control.Locked = locked;
			}
		}

		internal WinApplication.INavigationPanelItem[] GetNavigationPanelActions()
		{
			List<WinApplication.INavigationPanelItem> items = new List<WinApplication.INavigationPanelItem>();
			// Home is offered only if some ancestor is an IHomeView, and Up only when a parent
			// exists. Neither appears when UpAllowed is false, and Exit is always added last.
			if (UpAllowed)
			{
				{
					View view = ParentView;
					while (view != null)
					{
						if (view is IHomeView)
						{
							items.Add(HomeAction);
							break;
						}
						view = view.ParentView;
					}
				}
				if (ParentView != null)
				{
					items.Add(UpAction);
				}
			}
			// Recomputed on each call, so AnyViewShowing reflects the most recent navigation panel
			// build.
			anyViewShowing = false;
			foreach (var subView in navigationItems)
			{
				// Sub-views that fail the application's show check are left out of the panel.
				if (Application.CheckViewForShowOrOpen(subView, false))
				{
					items.Add(new WinApplication.NavigationPanelView(subView));
					anyViewShowing = true;
				}
			}
			items.Add(ExitAction);
			return items.ToArray();
		}

		bool anyViewShowing;
		protected bool AnyViewShowing
		{
			get
			{
				return anyViewShowing;
			}
		}

		/// <summary>
		/// Represents one delayed callback. A BackgroundWorker sleeps for the given milliseconds
		/// off the UI thread. On completion, the delegate runs only if the item was not cancelled,
		/// the application is not exiting, and the view is still the current open view.
		/// </summary>
		internal class TimerExecItem
		{
			BackgroundWorker worker;
			View view;
			int millis;
			WinApplication.WorkerDelegate completeDelegate;

			public TimerExecItem(View view, int millis, WinApplication.WorkerDelegate completeDelegate)
			{
				this.view = view;
				this.millis = millis;
				this.completeDelegate = completeDelegate;
				// Registering in the view's list lets DoCloseView cancel the item.
				this.view.timerExecItems.Add(this);
				worker = new BackgroundWorker();
				worker.DoWork += worker_DoWork;
				worker.RunWorkerCompleted += worker_RunWorkerCompleted;
				worker.RunWorkerAsync();
			}

			void worker_DoWork(object sender, DoWorkEventArgs e)
			{
				Thread.Sleep(millis);
			}

			void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
			{
				if (!cancel && !view.application.IsExiting() && view.application.CurrentOpenView == view)
				{
					completeDelegate.Invoke();
				}
				// The item removes itself from the list whether or not the delegate ran.
				completed = true;
				view.timerExecItems.Remove(this);
			}

			volatile bool cancel;
			public void Cancel()
			{
				cancel = true;
			}

			volatile bool completed;
			public bool Completed
			{
				get
				{
					return completed;
				}
			}
		}

		List<TimerExecItem> timerExecItems = new List<TimerExecItem>();
		internal void TimerExec(int millis, WinApplication.WorkerDelegate timerExec)
		{
			new TimerExecItem(this, millis, timerExec);
		}

		public bool IsOpening
		{
			get
			{
				return isOpening;
			}
			internal set
			{
				isOpening = value;
			}
		}

		protected internal virtual bool ShowBreadcrumb
		{
			get
			{
				return true;
			}
		}

		protected internal virtual bool CanShowView()
		{
			return true;
		}

		protected internal virtual string CanOpenViewError()
		{
			return null;
		}

		protected internal virtual string CloseViewQuestion
		{
			get
			{
				return null;
			}
		}

		System.Windows.Forms.Panel viewPanel;
		/// <summary>
		/// This flag is static and never reset, so focus is set on panel show only for the first
		/// view panel shown in the process.
		/// </summary>
		static bool firstViewPanelVisible;
		internal void DoDelayedBuildIfNeeded()
		{
			if (viewPanel == null)
			{
				viewPanel = CreatePanel(Application);
				viewPanel.VisibleChanged += viewPanel_VisibleChanged;
				DelayedBuild();
				// A view that builds no controls gets a title label with placeholder text so its
				// panel is not blank.
				if (this.Controls.Length == 0)
				{
					Label label = new Label(this);
					label.SetFont(Label.FontType.Title);
					label.Text = NoControlsText;
				}
			}
		}

		void viewPanel_VisibleChanged(object sender, EventArgs e)
		{
			if (viewPanel.Visible && !firstViewPanelVisible)
			{
				firstViewPanelVisible = true;
				SetFocusFirstControl();
			}
		}

		internal System.Windows.Forms.Panel ViewPanel
		{
			get
			{
				return viewPanel;
			}
		}

		public abstract string GetName();

		protected abstract void DelayedBuild();

		protected internal virtual bool OpenViewCheckDataNotDeleted()
		{
			// When a subclass names a table type, the check fails if that cached table has been
			// marked deleted. The lookup throws if the type is not cached anywhere up the chain.
			return OpenViewCheckDataNotDeletedType == null || DataTableCacheGet(OpenViewCheckDataNotDeletedType).Table != null;
		}

		protected virtual Type OpenViewCheckDataNotDeletedType
		{
			get { return null; }
		}

		protected internal virtual View OpenChildViewAuto()
		{
			return null;
		}

		protected internal virtual bool OpenParentViewAuto()
		{
			return false;
		}

		internal void DoOpenView(bool closingChildView)
		{
			// When returning from a child view, the data is redrawn only if
			// OpenViewFromChildReshowData is true. OpenViewFromChildShowData runs afterwards on
			// every return from a child.
			DataTableCacheClear();
			if (!closingChildView || OpenViewFromChildReshowData)
			{
				ClearView();
				OpenViewShowData();
			}
			if (closingChildView)
			{
				OpenViewFromChildShowData();
			}
			OpenViewStartAction();
		}

		protected virtual bool OpenViewFromChildReshowData
		{
			get
			{
				return false;
			}
		}

		protected virtual void OpenViewFromChildShowData()
		{
		}

		protected virtual void OpenViewShowData()
		{
		}

		protected virtual void OpenViewStartAction()
		{
		}

		internal void DoCloseView()
		{
			// Pending timers are cancelled here so their callbacks do not run on this view after
			// it closes.
			foreach (var timerExecItem in timerExecItems)
			{
				timerExecItem.Cancel();
			}
			timerExecItems.Clear();
			DataTableCacheClear();
			CloseView();
		}

		protected virtual void CloseView()
		{
		}

		internal void ResizeIfNeeded()
		{
			// Inside RedrawSmoothly, the relayout is skipped, because that method lays out once at
			// the end.
			if (Application.CurrentOpenView == this && !IsOpening && !isRedrawingSmoothly)
				Application.ResizeViewAndControls();
		}

		public delegate void RedrawSmoothlyDelegate();
		public void RedrawSmoothly(RedrawSmoothlyDelegate redrawSmoothly)
		{
			// Nested calls only run the delegate, so only the outermost call triggers the single
			// relayout.
			if (IsOpening || isRedrawingSmoothly)
			{
				redrawSmoothly();
			}
			else
			{
				isRedrawingSmoothly = true;
				redrawSmoothly();
				Application.ResizeViewAndControls();
				isRedrawingSmoothly = false;
			}
		}

		#region datacache
		/// <summary>
		/// Holds one cached table for one type on a view. Constructing an instance enters it in the
		/// view's cache, either replacing an entry of the same type in place or appending it. The
		/// cache array is rebuilt rather than changed in place.
		/// </summary>
		public abstract class DataTableCacheSetBase
		{
			public DataTableCacheSetBase(View view, Type type, Data.DataTable table)
			{
				this.view = view;
				this.type = type;
				this.table = table;
				List<DataTableCacheSetBase> items = new List<DataTableCacheSetBase>();
				bool found = false;
				foreach (var item in view.dataTableCache)
				{
					if (item.Type != type)
						items.Add(item);
					else
					{
						items.Add(this);
						found = true;
					}
				}
				if (!found)
					items.Add(this);
				view.dataTableCache = items.ToArray();
			}

			public void RemoveFromCache()
			{
				List<DataTableCacheSetBase> items = new List<DataTableCacheSetBase>();
				foreach (var item in view.dataTableCache)
				{
					if (item != this)
						items.Add(item);
				}
				view.dataTableCache = items.ToArray();
			}

			View view;

			Type type;
			internal Type Type
			{
				get
				{
					return type;
				}
			}

			Data.DataTable table;
			internal Data.DataTable Table
			{
				get
				{
					return table;
				}
			}

			internal void Refresh()
			{
				if (Table != null)
				{
					string name = Table.TableName;
					// The table is reloaded by its ID, and a null result throws with the table's
					// name. A table already marked deleted is skipped.
					table = DoRefresh(Table.ID);
					if (table == null)
						throw new InvalidOperationException(name + " has been deleted!");
				}
			}
			protected abstract DataTable DoRefresh(Guid id);

			internal void Deleted()
			{
				table = null;
			}
		}

		DataTableCacheSetBase[] dataTableCache = new DataTableCacheSetBase[] { };
		public abstract class DataTableCacheGetBase
		{
			public DataTableCacheGetBase(View view)
			{
				this.view = view;
			}

			View view;

			public delegate void DeletedDelegate();

			/// <summary>
			/// Casts the cached table to T. A table marked deleted comes back as null.
			/// </summary>
			protected T GetDataTable<T>() where T : DataTable
			{
				return (T)view.DataTableCacheGet(typeof(T)).Table;
			}
			protected void Deleted<T>() where T : DataTable
			{
				view.DataTableCacheGet(typeof(T)).Deleted();
			}
		}
		/// <summary>
		/// Searches this view first, then each ancestor in turn, so a child sees its parents'
		/// tables unless it caches its own of that type. Throws when no view in the chain has the
		/// type.
		/// </summary>
		private DataTableCacheSetBase DataTableCacheGet(Type type)
		{
			View view = this;
			while (view != null)
			{
				DataTableCacheSetBase item = Array.Find(view.dataTableCache, findDataTableCacheItem => findDataTableCacheItem.Type == type);
				if (item != null)
				{
					return item;
				}
				view = view.ParentView;
			}
			throw new InvalidOperationException(type.ToString() + " does not exist in the data cache!");
		}

		public void DataTableCacheRefresh()
		{
			// The stack reverses the parent chain so the refresh runs from the root view down to
			// this one.
			Stack<View> stack = new Stack<View>();
			View v = this;
			while (v != null)
			{
				stack.Push(v);
				v = v.ParentView;
			}
			while (stack.Count > 0)
			{
				v = stack.Pop();
				foreach (DataTableCacheSetBase item in v.dataTableCache)
				{
					item.Refresh();
				}
			}
		}

		internal void DataTableCacheClear()
		{
			dataTableCache = new DataTableCacheSetBase[] { };
		}

		internal string[] DataTableCacheRepresentations
		{
			get
			{
				List<string> list = new List<string>();
				foreach (DataTableCacheSetBase item in dataTableCache)
				{
					// Collects distinct, non-empty record representations from this view's own
					// cache only, in cache order.
					if (item != null && item.Table != null)
					{
						string s = item.Table.RecordRepresentation;
						if (!string.IsNullOrEmpty(s))
						{
							if (!list.Contains(s))
							{
								list.Add(s);
							}
						}
					}
				}
				return list.ToArray();
			}
		}
		#endregion

		#region reload transaction
		public delegate void ReloadDataDelegate();
		List<ReloadDataDelegate> reloadDatas = new List<ReloadDataDelegate>();
		public void AddTransactionReloadData(ReloadDataDelegate reloadData)
		{
			reloadDatas.Add(reloadData);
		}

		public void TransactionReloadData()
		{
			try
			{
				// An exception from any reload delegate goes to TerminalException, and the
				// remaining delegates do not run.
				foreach (ReloadDataDelegate reloadData in reloadDatas)
				{
					reloadData.Invoke();
				}
			}
			catch (Exception ex)
			{
				Application.TerminalException(ex);
			}
		}
		#endregion

		const string ValidationFailureMessage = "One or more fields has failed validation.\r\n\r\nHover over or tap the image next to the field to see the error(s).";

		public bool ValidateView()
		{
			bool ok = true;
			RedrawSmoothly(delegate
			{
				// Each old error is cleared before validating so stale messages vanish. Every
				// control is validated even after a failure, so all errors appear at once, and
				// ExtraValidation always runs too.
				foreach (var control in Controls)
				{
					control.ValidationError = null;
					if (!control.Validate())
					{
						ok = false;
					}
				}
				if (!ExtraValidation())
					ok = false;
				if (!ok)
				{
					Application.ShowError(ValidationFailureMessage);
				}
			});
			return ok;
		}

		protected virtual bool ExtraValidation()
		{
			return true;
		}

		public void ClearView()
		{
			RedrawSmoothly(delegate
			{
				foreach (var control in Controls)
				{
					control.Clear();
				}
			});
			if (!IsOpening)
				SetFocusFirstControl();
		}

		internal virtual void SetFocusFirstControl()
		{
			// Stops at the first control whose SetFocus reports success.
			foreach (var control in Controls)
			{
				if (control.SetFocus())
					return;
			}
		}

		protected virtual bool UpAllowed
		{
			get
			{
				return true;
			}
		}

		protected internal virtual void ChangeFullScreen()
		{
		}

		public delegate void ActionDelegate();
		protected internal virtual Action[] Actions
		{
			get
			{
				return new Action[] { };
			}
		}


		public virtual bool RefreshEnabled
		{
			get
			{
				return true;
			}
		}

		public virtual MultipleQuestion[] SaveQuestions
		{
			get
			{
				return new MultipleQuestion[] { };
			}
		}


		public virtual bool SaveEnabled
		{
			get
			{
				return true;
			}
		}
		public bool CanSave()
		{
			return ValidateView();
		}

		public virtual MultipleQuestion[] DeleteQuestions
		{
			get
			{
				return new MultipleQuestion[] { };
			}
		}


		public virtual bool DeleteEnabled
		{
			get
			{
				return true;
			}
		}

	}

	public abstract class View<T1, T2, T3> : View
		where T1 : WinDataApplication<T2>
		where T2 : Database
		where T3 : View.DataTableCacheGetBase
	{
		public View(T1 application, View parentView, bool horizontalFlow = false)
			: base(application, parentView, horizontalFlow)
		{
			// T3 is built by reflection with this view as its only argument, so T3 needs a public
			// constructor accepting it.
			dataTableCacheAccessor = (T3)Activator.CreateInstance(typeof(T3), this);
			// Registering DataTableCacheRefresh makes TransactionReloadData refresh the cached
			// tables of the whole parent chain.
			AddTransactionReloadData(DataTableCacheRefresh);
		}

		T3 dataTableCacheAccessor;
		public T1 Application
		{
			get
			{
				return (T1)base.Application;
			}
		}

		public T3 DataTableCacheGet
		{
			get
			{
				return dataTableCacheAccessor;
			}
		}

		public void RunTransactionShowErrorOrClose(Database.TransactionDataChangesDelegate dataChangesDelegate)
		{
			RunTransactionShowError(dataChangesDelegate, Application.CloseView);
		}
		public void RunTransactionDeleteShowErrorOrClose(Database.TransactionDataChangesDelegate dataChangesDelegate, DataTableCacheGetBase.DeletedDelegate deleted)
		{
			// On success, the caller's deleted callback runs before the view closes.
			RunTransactionShowError(dataChangesDelegate, delegate
			{
				deleted.Invoke();
				Application.CloseView();
			});
		}

		public void RunTransactionShowError(Database.TransactionDataChangesDelegate dataChangesDelegate, Database.TransactionSuccessDelegate successDelegate)
		{
			RunTransaction(dataChangesDelegate, successDelegate, Application.LogException);
		}

		public void RunTransaction(Database.TransactionDataChangesDelegate dataChangesDelegate, Database.TransactionSuccessDelegate successDelegate, Database.TransactionFailDelegate failDelegate)
		{
			// TransactionReloadData is passed as the reload step, so every delegate registered
			// with AddTransactionReloadData runs whenever the database's retry logic invokes that
			// step.
			Application.Database.RunTransactionWithRetries(dataChangesDelegate, TransactionReloadData, successDelegate, failDelegate);
		}
	}
}
