/*
 * Saves a plugin as an XML element tagged with its TypeName attribute, and rebuilds a plugin from
 * such an element by finding a type that reports the same TypeName, then letting the plugin load
 * its own content. Loading logs through EZLogger and returns false when no matching type is found
 * or the plugin's Load fails.
 */
using System;
using System.Xml;
using ValneVio.Xml;
using VelveZo.SystemUtils;

namespace ValneVio.SystemUtils.Plugins
{
	public class PluginUtils
	{
		#region Ctor

		public PluginUtils()
		{
		}

		#endregion Ctor

		public static XmlElement SavePlugin(string xmlElemName, IPlugin plugin, XmlSaveFile saveFile, XmlElement parent)
		{
			XmlElement pluginElem = saveFile.XmlDoc.CreateElement(xmlElemName);
			XmlUtils.AppendAttribute(saveFile.XmlDoc, pluginElem, "TypeName", plugin.TypeName);
			plugin.Save(saveFile, pluginElem);
			parent.AppendChild(pluginElem);
			return pluginElem;
		}

		public static bool TryToLoadPlugin(string requiredNodeName, XmlLoadFile loadFile, XmlNode parent, Type baseClassType,
			System.Reflection.Assembly useAssembly, out IPlugin loadedPlugin)
		{
			loadedPlugin = null;

			if (parent.Name != requiredNodeName)
			{
				return false;
			}

			string pluginTypeName;
			if (!XmlUtils.GetNodeAttribute(parent, "TypeName", out pluginTypeName))
			{
				return false;
			}

			object newObj;
			// First tries a subclass of baseClassType for pluginTypeName in useAssembly. If that
			// fails, the base class itself is created, and only when its TypeName differs is the
			// application assembly searched.
			if (!InheritedFinder.ConstructInheritedInstance(baseClassType, useAssembly,
				pluginTypeName, "", out newObj))
			{
				try {
					newObj = Activator.CreateInstance(baseClassType);
				} catch (System.MissingMethodException) {
					newObj = null;
				}
				loadedPlugin = (IPlugin)newObj;
				if ((newObj != null) && (loadedPlugin.TypeName != pluginTypeName))
				{
					if (!InheritedFinder.ConstructInheritedInstance(baseClassType, InheritedFinder.ApplicationAssembly,
						pluginTypeName, "", out newObj))
					{
						newObj = null;
					}
				}
			}

			loadedPlugin = (IPlugin)newObj;

			// Fails when no instance was made or its TypeName differs from the stored one.
			if ((newObj == null) || (loadedPlugin.TypeName != pluginTypeName))
			{
				EZLogger.Error("Incorrect plugin type " + pluginTypeName + "; Base type " + baseClassType.Name);

				return false;
			}

			if (!loadedPlugin.Load(loadFile, parent))
			{
				loadedPlugin = null;

				EZLogger.Error("Error loading graph node " + pluginTypeName);
				return false;
			}

			return true;
		}
	}
}
