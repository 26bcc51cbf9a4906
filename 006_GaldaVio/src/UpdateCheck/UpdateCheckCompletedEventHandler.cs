#region Using Directives

#endregion

namespace GaldaVio.UpdateCheck {
	/// <summary>
	///		Represents a method that will handle the <see
    ///		cref="UpdateChecker.CheckCompleted"/> event
	/// </summary>
	public delegate void UpdateCheckCompletedEventHandler(object sender, UpdateCheckCompletedEventArgs e);
}
