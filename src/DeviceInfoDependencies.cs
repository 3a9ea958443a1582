/*
 * Static getters choose a device type, OS version or model string from Application.platform and
 * return it through the StringReplacementStrategy2 property type. The editor and web player get
 * fixed placeholder values.
 */
using System;
using UnityEngine;


public class DeviceInfoDependencies {
	
	public DeviceInfoDependencies() {}
	
	#region Private Methods
	
	/// <summary>
	/// The editors and the OSX web player get editorString, Android gets androidString and iPhone
	/// gets iosString. Every other platform gets string.Empty.
	/// </summary>
	private static string switchBasedOffOfDeviceType(string editorString, string androidString, string iosString, string flashString = "")
	{
		if(Application.platform == RuntimePlatform.OSXEditor ||
			Application.platform == RuntimePlatform.WindowsEditor ||
				Application.platform == RuntimePlatform.OSXWebPlayer)
		{
			return editorString;
		}
		else if(Application.platform == RuntimePlatform.Android)
		{
			return androidString;
		}
		else if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			return iosString;
		}
		else
		{
			return string.Empty;
		}
	}	
	
	#endregion
	
	#region Public Methods
	
	public static StringReplacementStrategy2 deviceType {
		// The editor reports "android", so editor runs look like an Android device. On iPhone the
		// result is "ios".
		get { return switchBasedOffOfDeviceType("android", "android", "ios", "flash"); }
	}
	
	public static StringReplacementStrategy2 deviceVersion {
		get 
		{ 
			try
			{
				// Android gets the literal "android" here, not an OS version. Only iOS reads
				// SystemInfo.operatingSystem.
				return switchBasedOffOfDeviceType("13.37","android",SystemInfo.operatingSystem,"11");
			}
			catch(Exception e)
			{
				FlurryEvent.LogHardError("Error when getting device version",e.Message);
				// After logging the exception, a fixed fallback is returned so callers still get a
				// value.
				return "13.38";
			}
		}
	}
	
	
	public static StringReplacementStrategy2 deviceModel {
		get 
		{ 
			// On a device both mobile platforms report SystemInfo.deviceModel. Only the editor
			// gets the fixed "razer".
			return switchBasedOffOfDeviceType("razer",
				SystemInfo.deviceModel,
				SystemInfo.deviceModel,
				"flash"); 
		}
	}
	
	public static StringReplacementStrategy2 notificationId {
	 	get { return string.Empty;}
	}
	#endregion
}
