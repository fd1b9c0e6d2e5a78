namespace IxteTix.Configuration
{
    using System;
    using System.IO;

    using Microsoft.Win32;

    /// <summary>
    /// The WindowsRegistryKeyHandler class is used to interact with the registry keys
    /// </summary>
    public class WindowsRegistryKeyHandler
    {
        private readonly string _softwareKey;

        /// <summary>
        /// Every key lives under this folder of the current user hive.
        /// </summary>
        private readonly string _defaultPath = @"Software\Prireren";

        /// <summary>
        /// The constructor of the registry key handler.
        /// </summary>
        /// <param name="softwareKey">The software key used to operate on.</param>
        public WindowsRegistryKeyHandler(string softwareKey)
        {
            this._softwareKey = softwareKey;
        }

        /// <summary>
        /// Retrieves the value associated with the specified key and path.
        /// </summary>
        /// <param name="pathKey">The key path.</param>
        /// <param name="key">The key.</param>
        /// <returns>The value associated with the specified key and path. Null if the value isn't as String or not found.</returns>
        public string? Get(string pathKey, string key)
        {
            // Empty path targets the program key itself rather than a version subkey.
            string keyCurrentUser = string.IsNullOrEmpty(pathKey) ? Path.Combine(this._defaultPath, this._softwareKey) : Path.Combine(this._defaultPath, this._softwareKey, pathKey);

            using (RegistryKey? currentUserKey = Registry.CurrentUser.OpenSubKey(keyCurrentUser))
            {
                object? o = currentUserKey?.GetValue(key);
                // Values of a non-string kind count as missing, so GetOrDefault overwrites them.
                return o != null && currentUserKey?.GetValueKind(key) == RegistryValueKind.String ? (string)o : null;
            }
        }

        /// <summary>
        /// Retrieves the value associated with the specified key and path or if not found set the variable with the default value.
        /// </summary>
        /// <param name="pathKey">The key path.</param>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The value associated with the specified key and path or the default value.</returns>
        public string GetOrDefault(string pathKey, string key, string defaultValue)
        {
            string? data = this.Get(pathKey, key);
            if (data != null)
            {
                return data;
            }

            // A missing or non-string value is replaced with the default.
            this.Set(pathKey, key, defaultValue);
            return defaultValue;
        }

        /// <summary>
        /// Sets a string value in the registry.
        /// </summary>
        /// <param name="pathKey">The path of the key in the registry.</param>
        /// <param name="key">The name of the value to be stored.</param>
        /// <param name="value">The value to be stored in the registry.</param>
        public void Set(string pathKey, string key, string value)
        {
            string keyCurrentUser = string.IsNullOrEmpty(pathKey) ? Path.Combine(this._defaultPath, this._softwareKey) : Path.Combine(this._defaultPath, this._softwareKey, pathKey);

            using RegistryKey? currentUserKey = Registry.CurrentUser.CreateSubKey(keyCurrentUser);
            if (currentUserKey == null)
            {
                throw new Exception("Unable to set registry value, can't find key path: " + keyCurrentUser);
            }

            currentUserKey.SetValue(key, value, RegistryValueKind.String);
        }

        /// <summary>
        /// Deletes a registry value from the specified key path.
        /// </summary>
        /// <param name="pathKey">The path of the registry key.</param>
        /// <param name="key">The name of the value to be deleted.</param>
        public void Delete(string pathKey, string key)
        {
            string keyCurrentUser = string.IsNullOrEmpty(pathKey) ? Path.Combine(this._defaultPath, this._softwareKey) : Path.Combine(this._defaultPath, this._softwareKey, pathKey);
            using RegistryKey? currentUserKey = Registry.CurrentUser.OpenSubKey(keyCurrentUser, true);
            // A missing key or value is ignored.
            currentUserKey?.DeleteValue(key, false);
        }

        /// <summary>
        /// Deletes a registry sub tree from the current user's root software key.
        /// </summary>
        /// <param name="pathKey">The key path relative to the root complete path.</param>
        public void Delete(string pathKey)
        {
            string keyCurrentUser = Path.Combine(this._defaultPath, this._softwareKey);
            using RegistryKey? currentUserKey = Registry.CurrentUser.OpenSubKey(keyCurrentUser, true);
            // Removes the subkey and everything under it.
            currentUserKey?.DeleteSubKeyTree(pathKey);
        }
    }
}
