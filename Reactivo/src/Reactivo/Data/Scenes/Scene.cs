/*
 * Abstract base for scenes. It holds a serialized name and hotkey and leaves cloning and rendering
 * from an IFrameSource to subclasses.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ValneVio.Xml;

namespace Reactivo.Data.Scenes
{
	public abstract class Scene
	{
		[XmlStclSerialized(SaveName = "Name")]
		string name = string.Empty;

		#region accessible
		public string Name
		{
			get => name;
			set => name = value;
		}
		#endregion

		/// <summary>
		/// Passed to DisplaySettings. What the callback and the revert flag do is left to the
		/// overriding scene.
		/// </summary>
		public class DisplaySettingsContext
		{
			public Action SceneChanged;
			public Window ParentWindow { get; set; }
			public bool RevertToPreviousScene { get; set; } = false;
		}

		public virtual void Clear() { }
		public virtual void DisplaySettings(DisplaySettingsContext dsc)
		{

		}

		[XmlStclSerialized(SaveName = "Hotkey")]
		HotkeyWithModifiers hotKey = new HotkeyWithModifiers();
		public HotkeyWithModifiers HotKey
		{
			get => hotKey;
			set => hotKey = value;
		}
		/// <summary>
		/// Intended for subclass Clone overrides. The hotkey is cloned so the copies don't share
		/// it, and a null hotkey stays null.
		/// </summary>
		protected void CopyBaseClassMembers(Scene scene)
		{
			name = scene.name;
			hotKey = scene.hotKey?.Clone();
		}
		public abstract Scene Clone();

		public abstract void Render(IFrameSource rsc);
	}
}
