/*
 * Keeps AES-encrypted strings as values under HKEY_CURRENT_USER\SOFTWARE\<appName>, storing every
 * value under its upper-cased name when reading or writing. Each public method rebuilds key_name
 * from appName before touching the registry, and the private helpers rely on that field already
 * being set. Failures inside the helpers are shown in a Windows Forms message box, since
 * showErrors is set to true before each public operation, and the helpers then return null, false
 * or 0.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;

namespace ValneVio.DRM
{
    public class RegistryReadWrite : StorageBase
    {
        private bool showErrors = true;
        /// <summary>
        /// AES key for every value this store reads or writes; RedundantFile.Init XORs bytes into
        /// this array through the Key getter after construction.
        /// </summary>
        private byte[] key = { 0x00, 0x00, 0x00, 0x00,
                               0x00, 0x00, 0x00, 0x00,
                               0x00, 0x00, 0x00, 0x00,
                               0x00, 0x00, 0x00, 0x00, };
        private string appName = string.Empty;
        private string key_name = @"SOFTWARE\";
        private RegistryKey basekey = Registry.CurrentUser;

        public RegistryReadWrite(string _appName)
        {
            appName = _appName;
        }

        public byte[] Key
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

        public string AppName
        {
            get
            {
                return appName;
            }
        }

        /// <summary>
        /// False for an empty appName or a key with no values, which also covers a key that does
        /// not exist.
        /// </summary>
        public bool Exists(string name)
        {
            if (appName == string.Empty)
                return false;
            key_name = @"SOFTWARE\" + appName;
            showErrors = true;

            if (getValueCount() == 0)
                return false;

            return getValue(name) != null;
        }

        public string ReadFile(string name)
        {
            if (appName == string.Empty)
                return string.Empty;
            key_name = @"SOFTWARE\" + appName;
            showErrors = true;
            if (getValueCount() == 0)
                return string.Empty;

            // getValue returns null when the key vanished between calls, the value is missing, or
            // the value is not a string.
            return AES.Decrypt(getValue(name), (byte[])Key);
        }
        public void WriteFile(string name, string data)
        {
            if (appName == string.Empty)
                return;
            key_name = @"SOFTWARE\" + appName;
            showErrors = true;
            string encodedString = AES.Encrypt(data, (byte[])Key);
            // CreateSubKey opens the key or creates it, so the first write creates
            // SOFTWARE\<appName>.
            setValue(name, encodedString);
        }

        private string getValue(string value_name)
        {
            using (RegistryKey key_run = basekey.OpenSubKey(key_name))
            {
                if (key_run == null) return null;
                try
                {
                    // A non-string value makes the cast throw, which shows a message box and
                    // returns null.
                    return (string)key_run.GetValue(value_name.ToUpper());
                }
                catch (Exception error)
                {
                    ErrorMessage(error, "Не удалось получить данные из статистики:\r\n" + value_name.ToUpper());
                    return null;
                }
            }
        }

        private bool setValue(string value_name, object value)
        {
            try
            {
                using (RegistryKey key_run = basekey.CreateSubKey(key_name))
                    key_run.SetValue(value_name.ToUpper(), value);
                return true;
            }
            catch (Exception error)
            {
                ErrorMessage(error, "Не удалось записать данные в статистику:\r\n" + value_name.ToUpper());
                return false;
            }
        }

        private bool deleteValue(string value_name)
        {
            try
            {
                using (RegistryKey key_run = basekey.CreateSubKey(key_name))
                {
                    if (key_run == null) return true;
                    key_run.DeleteValue(value_name);
                }
                return true;
            }
            catch (Exception error)
            {
                ErrorMessage(error, "Не удалось удалить данные из статистики:\r\n" + key_name);
                return false;
            }
        }

        /// <summary>
        /// Removes the whole SOFTWARE\&lt;appName&gt; tree, including any subkeys, if it exists.
        /// </summary>
        private bool deleteKey()
        {
            try
            {
                RegistryKey registryKey = basekey;
                if (registryKey.OpenSubKey(key_name) != null)
                    registryKey.DeleteSubKeyTree(key_name);
                return true;
            }
            catch (Exception error)
            {
                ErrorMessage(error, "Не удалось удалить данные из статистики:\r\n" + key_name);
                return false;
            }
        }

        private int getKeyCount()
        {
            try
            {
                using (RegistryKey key_run = basekey.OpenSubKey(key_name))
                {
                    if (key_run != null)
                        return key_run.SubKeyCount;
                    return 0;
                }
            }
            catch (Exception error)
            {
                ErrorMessage(error, "Не удалось подсчитать количество записей статистики:\r\n" + key_name);
                return 0;
            }
        }

        private int getValueCount()
        {
            try
            {
                using (RegistryKey key_run = basekey.OpenSubKey(key_name))
                {
                    if (key_run != null)
                        return key_run.ValueCount;
                    return 0;
                }
            }
            catch (Exception error)
            {
                ErrorMessage(error, "Не удалось подсчитать количество записей статистики:\r\n" + key_name);
                return 0;
            }
        }

        private void ErrorMessage(Exception e, string place)
        {
            if (showErrors)
                MessageBox.Show(e.Message, place, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
