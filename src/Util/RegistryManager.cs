using System;
using Microsoft.Win32;

namespace Util
{
    /// <summary>
    /// Reads and writes string values under one registry key: BaseRegistryKey\SubKey, by default the
    /// program's own key of the current user.
    /// </summary>
    public class RegistryManager
    {
        public RegistryKey BaseRegistryKey { get; set; } = Registry.CurrentUser;

        public string SubKey { get; set; } = @"SOFTWARE\LiveAV";

        /// <summary>
        /// Value of that name, or null when the key or the value is absent or can't be read.
        /// </summary>
        public string Read(string name)
        {
            try
            {
                using (RegistryKey key = BaseRegistryKey.OpenSubKey(SubKey))
                {
                    return key == null ? null : key.GetValue(name) as string;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Stores the value, creating the key when needed. False on failure.
        /// </summary>
        public bool Write(string name, string value)
        {
            try
            {
                using (RegistryKey key = BaseRegistryKey.CreateSubKey(SubKey))
                {
                    key.SetValue(name, value);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the value of that name; a missing value is not an error. False on failure.
        /// </summary>
        public bool DeleteKey(string name)
        {
            try
            {
                using (RegistryKey key = BaseRegistryKey.CreateSubKey(SubKey))
                {
                    key.DeleteValue(name, false);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
