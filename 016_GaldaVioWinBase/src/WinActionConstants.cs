using GaldaVio.Constants;
using System;
using System.Windows.Forms;

namespace GaldaVio.WinBase
{
	/// <summary>
	/// A set of values defined by the WinForms implementation of the view layer.
	/// </summary>
	static class WinActionConstants
	{
		/// <summary>
		/// The text to show on any button associated with this action.
		/// </summary>
		 public static string Label(WinAction action, WinApplication application, View view)
		{
			switch(action)
			{
				// Walks up the parent views and uses the nearest home view's name, e.g. "Results
				// Home"; without one the label is " Home" with a leading space.
				case WinAction.Home:
					String prefix = "";
					for (View temp = view.ParentView; temp != null; temp = temp.ParentView)
					{
					    if(temp is IHomeView)
						{
							IHomeView home = temp as IHomeView;
							prefix = home.HomeName;
							break;
						}

					}								
					return prefix + " Home";
				
				case WinAction.Up: return "Up";
				case WinAction.Refresh: return "Refresh";				
				case WinAction.Save: return "Save";
				case WinAction.Delete: return "Delete";
                case WinAction.Print: return "Print";
                // The label shows the mode the button switches to, not the current one.
                case WinAction.FullScreen: return (application.IsFullScreen ? "Normal" : "Full");
				case WinAction.Help: return "View Help";
				case WinAction.Exit: return "Exit";
				case WinAction.Search: return "Search";
                case WinAction.Clear: return "Clear";
                // Views with a folder browser act on several files, so the label becomes plural.
                case WinAction.ReadFile:
                    if (ViewContainsBrowseFolder(view))
                        return "Read Files";
                    return "Read File";                
                case WinAction.WriteFile:
                    if (ViewContainsBrowseFolder(view))
                        return "Write Files";
                    return "Write File";
                // Every action needs a case here, in Image and in ShortcutKey, or an exception is
                // thrown when its button is built.
                default: throw new ApplicationException("Unknown action: " + action.ToString());
			}
		}

        private static bool ViewContainsBrowseFolder(View view)
        {
            return view != null && view.ContainsBrowseFolderControl;
        }

		 /// <summary>
		  /// The image url to show on any button associated with this action.
		  /// </summary>
		 public static string Image(WinAction action)
		 {
			 switch(action)
			 {
				 case WinAction.Home: return "Home.gif";
				 case WinAction.Up: return "Up.gif";
				 case WinAction.Refresh: return "Refresh.gif";				 
				 case WinAction.Save: return "Save.gif";
                 case WinAction.Delete: return "Delete.gif";
                 case WinAction.Print: return "Print.gif";
                 case WinAction.FullScreen: return "View.gif";
                 case WinAction.Help: return "Help.gif";
                 case WinAction.Exit: return "Exit.gif";
                 case WinAction.Search: return "Find.gif";
                 case WinAction.Clear: return "Clear.gif";
                 case WinAction.ReadFile: return "Read.gif";
                 case WinAction.WriteFile: return "Write.gif";
                 default: throw new ApplicationException("Unknown action: " + action.ToString());
			 }
		 }


		/// <summary>
		/// An array of possible WinForms keyboard shortcuts that user can click to activate action. None of the keyboard shortcuts need to be clicked, and sequences can also be used. Null shortcuts are possible but not advised.
		/// </summary>
		/// <example>Copy action might have two shortcuts, Control-C, and Control-Shift-C. Similarly, Exit might have zero shortcuts shortcuts, or might have just one: Alt-F4. In this case just provide null - do not send an empty array.</example>
		 public static Keys[][] ShortcutKey(WinAction action)
		 {

			 switch(action)
			 {
				 // Each inner array is one key combination; the outer array lists alternatives.
				 case WinAction.Home: return new Keys[][]{
					 new Keys[] {Keys.Alt, Keys.Home}};

				 case WinAction.Up: return new Keys[][]{
					 new Keys[] {Keys.Alt, Keys.Up}};

				 case WinAction.Refresh: return new Keys[][]{
					 new Keys[] {Keys.F5}};				 

				 case WinAction.Save: return new Keys[][]{
					 new Keys[] {Keys.Control, Keys.S}};

				 case WinAction.Delete: return new Keys[][]{
					 new Keys[] {Keys.Control, Keys.D}};

                 case WinAction.Print: return new Keys[][]{
					 new Keys[] {Keys.Control, Keys.P}};

				 case WinAction.FullScreen: return new Keys[][]{
					 new Keys[] {Keys.F11}};

                 case WinAction.Help: return new Keys[][]{
					 new Keys[] {Keys.F1}};

				 // Exit has no shortcut, so null is returned rather than an empty array.
				 case WinAction.Exit: return null;

				 // Search fires on Enter as well as Control-F.
				 case WinAction.Search: return new Keys[][] {
					 new Keys[] {Keys.Enter}, new Keys[]{Keys.Control, Keys.F}};

		         case WinAction.Clear: return new Keys[][]{
					 new Keys[] {Keys.Control, Keys.N}};

				 case WinAction.ReadFile: return new Keys[][]{
					 new Keys[] {Keys.Alt, Keys.R}};

				 case WinAction.WriteFile: return new Keys[][]{
					 new Keys[] {Keys.Alt,  Keys.W}};

                 default: throw new ApplicationException("Unknown action: " + action.ToString());
			 }
		 }
	}
}
