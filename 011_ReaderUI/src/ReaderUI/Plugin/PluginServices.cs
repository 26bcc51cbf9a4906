using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GaldaVio.Common;

namespace ReaderUI.Plugin
{
    /// <summary>
    /// A plug-in found in the plugins folder: the DLL it came from and its instance.
    /// </summary>
    public class AvailablePlugin
    {
        public string AssemblyPath { get; set; }

        public IPlugin_v20 Instance { get; set; }
    }

    /// <summary>
    /// The plug-ins found, looked up by their name.
    /// </summary>
    public class AvailablePlugins : List<AvailablePlugin>
    {
        /// <summary>The plug-in whose Name (or DLL path) is the given text; null if there is none.</summary>
        public AvailablePlugin Find(string pluginNameOrPath)
        {
            return this.FirstOrDefault(item => item.Instance.Name == pluginNameOrPath || item.AssemblyPath == pluginNameOrPath);
        }
    }

    /// <summary>
    /// Loads the plug-ins: each DLL of the plugins folder is scanned for public classes that
    /// implement IPlugin_v20; each is created, given this host and initialized.
    /// </summary>
    public class PluginServices : IPluginHost_v20
    {
        public AvailablePlugins AvailablePlugins { get; } = new AvailablePlugins();

        public void FindPlugins(string path)
        {
            ClosePlugins();

            if (!Directory.Exists(path))
            {
                Program.OnLogEvent("Plugins folder not found: " + path, LogLevel.Warning);
                return;
            }

            foreach (string fileName in Directory.GetFiles(path, "*.dll"))
            {
                try
                {
                    foreach (Type type in Assembly.LoadFrom(fileName).GetTypes())
                    {
                        if (!type.IsPublic || type.IsAbstract || !typeof(IPlugin_v20).IsAssignableFrom(type))
                            continue;

                        var plugin = new AvailablePlugin { AssemblyPath = fileName, Instance = (IPlugin_v20)Activator.CreateInstance(type) };
                        plugin.Instance.Host = this;
                        plugin.Instance.Initialize();
                        AvailablePlugins.Add(plugin);
                        Program.OnLogEvent(string.Format("Plugin loaded: {0} v{1} ({2})", plugin.Instance.Name, plugin.Instance.Version, fileName), LogLevel.Info);
                    }
                }
                catch (Exception ex)
                {
                    Program.OnLogEvent("Failed to load plugin " + fileName, ex);
                }
            }
        }

        public void ClosePlugins()
        {
            foreach (AvailablePlugin plugin in AvailablePlugins)
            {
                plugin.Instance.Dispose();
            }
            AvailablePlugins.Clear();
        }
    }
}
