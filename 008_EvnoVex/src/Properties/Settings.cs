using System.Configuration;

namespace EvnoVex.Properties
{
	internal sealed partial class Settings
	{
		// Mono saves a setting that still holds its default as an empty value, so the default would be
		// lost at the next start: before a save every setting is given its value anew.
		public Settings()
		{
			SettingsSaving += (sender, e) =>
			{
				foreach (SettingsProperty property in Properties) this[property.Name] = this[property.Name];
			};
		}
	}
}
