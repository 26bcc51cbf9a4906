namespace GaldaVio.Localization
{
    using System;

    /// <summary>
    /// Enthält Daten für das Ereignis einer fehlenden Resource.
    /// </summary>
    public class ItemMissingEventArgs : EventArgs
    {
        /// <summary>
        /// Der Dialog, in dem die Resource gesucht wurde.
        /// </summary>
        public string Dialog { get; private set; }

        /// <summary>
        /// Der Key der fehlenden Resource.
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// Initalisiert eine neue Klasseninstanz mit dem Dialog und dem Key der fehlenden Resource.
        /// </summary>
        /// <param name="dialog">Das Form.</param>
        /// <param name="key">Der Name des Controls.</param>
        public ItemMissingEventArgs(string dialog, string key)
        {
            // Dialog is empty when the text was looked up without a dialog, so an empty value
            // means a global key, not an unknown form.
            Dialog = dialog;
            Key = key;
        }
    }
}
