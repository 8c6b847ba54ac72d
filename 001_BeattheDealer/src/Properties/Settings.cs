/*
 * Keeps two per-user strings through ApplicationSettingsBase, read and written by key through one
 * shared, synchronized instance.
 */
using System.Configuration;

namespace BeattheDealer.Properties
{
    // The login that MainWindow remembers between runs, stored per user.
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance for access from several threads, and every caller shares
        /// this one object.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("Username")]
        public string SavedUsername
        {
            // The indexer key must match the property name, since settings are stored under that
            // name.
            get => (string)this["SavedUsername"];
            set => this["SavedUsername"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SavedPassword
        {
            get => (string)this["SavedPassword"];
            set => this["SavedPassword"] = value;
        }
    }
}
