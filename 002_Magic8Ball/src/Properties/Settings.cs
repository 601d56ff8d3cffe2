using Microsoft.Win32;

namespace Magic8Ball.Properties
{
    /// <summary>
    /// Named string settings kept in the registry under HKCU\Software\Magic8Ball, so they survive a
    /// restart.
    /// </summary>
    public static class Settings
    {
        private const string KeyName = @"Software\Magic8Ball";

        /// <summary>
        /// The saved value of name, or defaultValue when none is saved.
        /// </summary>
        public static string GetSetting(string name, string defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyName))
            {
                return key == null ? defaultValue : (string)key.GetValue(name, defaultValue);
            }
        }

        public static void PutSetting(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName))
            {
                key.SetValue(name, value);
            }
        }
    }
}
