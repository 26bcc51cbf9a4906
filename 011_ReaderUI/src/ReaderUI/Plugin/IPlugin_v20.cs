using System.Windows.Forms;
using GaldaVio;
using GaldaVio.Common;

namespace ReaderUI.Plugin
{
    /// <summary>
    /// An output plug-in of ReaderUI (version 2.x of the interface): a class in a DLL of the plugins
    /// folder. The host creates it, sets Host, calls Initialize, and while the plug-in is the chosen
    /// output it calls Start and Stop and hands on every card read-out and online punch.
    /// </summary>
    public interface IPlugin_v20
    {
        IPluginHost_v20 Host { get; set; }

        string Name { get; }

        string Description { get; }

        string Author { get; }

        string Version { get; }

        /// <summary>ReaderUI versions the plug-in works with, e.g. "2.*".</summary>
        string CompatibleVersion { get; }

        /// <summary>The plug-in's settings as text, shown on the Plugins tab.</summary>
        string ConfigurationString { get; }

        UserControl MainInterface { get; }

        event FileLoggerEventHandler PluginExceptionOccured;

        event FileLoggerEventHandler PluginWriteLogEntry;

        void Initialize();

        void Dispose();

        void ShowConfigDialog(IWin32Window owner);

        void Start();

        void Stop();

        void CardRead(object sender, GaldavioDataEventArgs e);

        void OnlineStampRead(object sender, GaldavioDataEventArgs e);
    }

    /// <summary>
    /// The program that hosts the plug-ins (ReaderUI's plug-in services).
    /// </summary>
    public interface IPluginHost_v20
    {
    }
}
