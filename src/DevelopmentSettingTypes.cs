/// <summary>
/// Keys of the configuration settings read through DevelopmentSettings.getConfigurationSetting.
/// </summary>
public enum DevelopmentSettingTypes
{
	BUNDLE_VERSION,
	FLURRY_ID_ANDROID,
	SERVICE_BASE_URL,
	CONFIGDATA_VERSION,
	DATA_VERSION,
}
