namespace SW_Version_Programmer.Properties
{
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
	{
		private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		// Development builds take the local speed fix, like the console mode.
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("False")]
		public bool development_mode
		{
			get { return ((bool)(this["development_mode"])); }
			set { this["development_mode"] = value; }
		}

		// Busy-wait units between the bytes sent (0 sends each packet in one write).
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("0")]
		public int communication_speed_fix_global
		{
			get { return ((int)(this["communication_speed_fix_global"])); }
			set { this["communication_speed_fix_global"] = value; }
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("0")]
		public int communication_speed_fix_local
		{
			get { return ((int)(this["communication_speed_fix_local"])); }
			set { this["communication_speed_fix_local"] = value; }
		}
	}
}
