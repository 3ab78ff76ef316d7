using Microsoft.Win32;

namespace WhatsApp.Helper
{
    public static class RegistryHelper
    {
        /// <summary>
        /// A value under root\subKeyPath as text, or null when the key or the value is absent.
        /// </summary>
        public static string GetRegistryData(RegistryKey root, string subKeyPath, string valueName)
        {
            using (var key = root.OpenSubKey(subKeyPath))
            {
                return key == null ? null : key.GetValue(valueName) as string;
            }
        }
    }
}
