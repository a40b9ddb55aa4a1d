using System.Windows;
using System.Windows.Input;
using ValneVio.Xml;

namespace Reactivo.Data
{
    /// <summary>
    /// Hotkey including Modifiers and MouseButtons (MahApps)
    /// </summary>
    public class HotkeyWithModifiers
    {

        /// <summary>
        /// Key, used to check if the Hotkey is used (not None)
        /// </summary>
        public Key Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }

        /// <summary>
        /// ModiferKeys
        /// </summary>
        public ModifierKeys Modifiers
        {
            get
            {
                return modifiers;
            }
            set
            {
                modifiers = value;
            }
        }

        /// <summary>
        /// Is the HotKey used?
        /// </summary>
        public bool IsUsed
        {
            get
            {
                // Key.None marks an unused hotkey, whatever the modifiers are.
                return key != Key.None;
            }
        }

        /// <summary>
        /// Clones the HotKey
        /// </summary>
        /// <returns></returns>
        public HotkeyWithModifiers Clone()
        {
            // Key and ModifierKeys are enums, so the clone shares nothing with the original.
            HotkeyWithModifiers hot = new HotkeyWithModifiers();
            hot.key = key;
            hot.modifiers = modifiers;
            return hot;
        }

        //Definitions
        [XmlStclSerialized(SaveName = "Hotkey")]
        private Key key = Key.None;
        [XmlStclSerialized(SaveName = "Modifiers")]
        private ModifierKeys modifiers = ModifierKeys.None;
    }
}
