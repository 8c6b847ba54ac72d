using System.Configuration;

namespace Roulette.Properties
{
    // The login that MainWindow remembers between runs, stored per user; empty means none saved.
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SavedUsername
        {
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
