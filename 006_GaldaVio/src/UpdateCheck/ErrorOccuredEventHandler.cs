using System;

#region Using Directives


#endregion

namespace GaldaVio.UpdateCheck {
	/// <summary>
	///		Represents the method that will handle the event raised when an error has occured
	/// </summary>
	public delegate void ErrorOccuredEventHandler(object sender, Exception e);
}
