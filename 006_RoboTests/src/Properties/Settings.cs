/*
 * Each property reads and writes the base indexer under its own name, so the property name is the
 * settings key; the attributes make each setting per user and give its default when none is saved.
 */
namespace RoboTests.Properties
{
    /// <summary>The station's user settings (defaults in App.config).</summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// One shared instance, wrapped by Synchronized for use from several threads.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("False")]
        public bool EnableCaptureDevice
        {
            get => (bool)this[nameof(EnableCaptureDevice)];
            set => this[nameof(EnableCaptureDevice)] = value;
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("")]
        public string Station_name
        {
            get => (string)this[nameof(Station_name)];
            set => this[nameof(Station_name)] = value;
        }

        /// <summary>The station's own test devices, as JSON.</summary>
        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("[]")]
        public string Local_test_devices
        {
            // Raw JSON text; the default is an empty array, so no local devices until one is
            // saved.
            get => (string)this[nameof(Local_test_devices)];
            set => this[nameof(Local_test_devices)] = value;
        }
    }
}
