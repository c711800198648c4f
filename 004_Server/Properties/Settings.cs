using System.Configuration;

namespace Server.Properties {

    internal sealed partial class Settings {

        /// <summary>
        /// Mono's settings provider saves a setting that still holds its default as an empty value,
        /// which reads back as "" or the type's default. Setting each user setting to its own value
        /// before a save makes the provider write the value itself.
        /// </summary>
        public Settings() {
            SettingsSaving += (sender, e) => {
                foreach (SettingsProperty property in Properties)
                    if (property.Attributes[typeof(UserScopedSettingAttribute)] != null)
                        this[property.Name] = this[property.Name];
            };
        }
    }
}
