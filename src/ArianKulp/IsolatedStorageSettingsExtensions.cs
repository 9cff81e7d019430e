using System.IO.IsolatedStorage;

namespace ArianKulp
{
    public static class IsolatedStorageSettingsExtensions
    {
        /// <summary>
        /// Adds the value, or replaces the one already kept under the key.
        /// </summary>
        public static void TrySetValue(this IsolatedStorageSettings settings, string key, object value)
        {
            settings[key] = value;
        }

        /// <summary>
        /// Removes the value kept under the key, if there is one; true when there was.
        /// </summary>
        public static bool TryDeleteValue(this IsolatedStorageSettings settings, string key)
        {
            return settings.Remove(key);
        }
    }
}
