#region Using Directives


#endregion

namespace GaldaVio.Localization {

	/// <summary>
	///		Represents the method that will handle the <see cref="LocalizationManager.ItemMissing"/> event
	/// </summary>
	public delegate void ItemMissingEventHandler(object sender, ItemMissingEventArgs e);
}
