/*
 * Picks a named quality level at startup and adjusts it for the next run based on frame rate.
 * Awake uses the level saved in PlayerPrefs, or chooses one by system memory and saves it, then
 * applies it. Update keeps a smoothed frame rate. When that rate falls below 20 or rises above 50,
 * it saves the next lower or higher level, which takes effect only at the next Awake.
 */
using System;
using UnityEngine;

public class SetupLOD : MonoBehaviour
{
	private bool pendingLowerQuality = false;
	private bool pendingHigherQuality = false;

	private float cumulativeFPS = 35;
	private static string AndroidQualitySettingKey = "AndroidQualitySetting";

	void Awake()
	{
		D.Log("Android device settings =>  processor:"+SystemInfo.processorType
			+" memory:"+SystemInfo.systemMemorySize+	" graphicsMemory:"+SystemInfo.graphicsMemorySize
			+	" deviceName:"+SystemInfo.deviceName+	" deviceModel:"+SystemInfo.deviceModel);
		string levelName = PlayerPrefs.GetString(AndroidQualitySettingKey);

		if(string.IsNullOrEmpty(levelName))
		{
			if ( SystemInfo.systemMemorySize < 512 ) // less than 512 mb
				levelName = "AndroidLevel1";
			else if ( SystemInfo.systemMemorySize < 1024) // less than 1024 mb
				levelName = "AndroidLevel3";
			else
				levelName = "AndroidLevel5";
			SaveNewQualityLevel(levelName);
		}
		
		// A saved name that matches no quality level leaves the current level unchanged.
		for(int i = 0; i < QualitySettings.names.Length; i++)
		{
			string name = QualitySettings.names[i];
			if(name == levelName)
			{
				QualitySettings.SetQualityLevel(i);
				break;
			}
		}
		Shader.globalMaximumLOD = (int)QualitySettings.lodBias;
		// One vsync interval gives a target of 60 and two give 30; with vsync off the target is 0.
		Application.targetFrameRate = QualitySettings.vSyncCount > 0 ? 60 / QualitySettings.vSyncCount : 0;
		
		D.Log("Quality Level: " + QualitySettings.names[ QualitySettings.GetQualityLevel() ]);
	}

	void SaveNewQualityLevel( string levelName )
	{
		PlayerPrefs.SetString(AndroidQualitySettingKey, levelName);
		PlayerPrefs.Save();
	}

	void LowerQuality()
	{
		// The pending flags stop repeated saves in the same direction until a change in the
		// opposite direction is saved.
		if (pendingLowerQuality) return;

		D.Log( "Lowering Quality. Current quality Level: " + QualitySettings.names[ QualitySettings.GetQualityLevel() ] );

		string levelName = null;
		if (QualitySettings.names[QualitySettings.GetQualityLevel()].CompareTo("AndroidLevel5") == 0)
		{
			levelName = "AndroidLevel3";
		}
		else if (QualitySettings.names[QualitySettings.GetQualityLevel()].CompareTo("AndroidLevel3") == 0)
		{
			levelName = "AndroidLevel1";
		}
		else
		{
			D.Log("Can't lower quality further.");
			levelName = QualitySettings.names[ QualitySettings.GetQualityLevel() ];
		}

		D.Log("New quality Level: " + levelName);
		SaveNewQualityLevel(levelName);

		pendingLowerQuality = true;
		pendingHigherQuality = false;
	}

	void RaiseQuality()
	{
		if (pendingHigherQuality) return;

		D.Log( "Raising Quality. Current quality Level: " + QualitySettings.names[ QualitySettings.GetQualityLevel() ] );

		string levelName = null;
		if (QualitySettings.names[QualitySettings.GetQualityLevel()].CompareTo("AndroidLevel1") == 0)
		{
			levelName = "AndroidLevel3";
		}
		else if (QualitySettings.names[QualitySettings.GetQualityLevel()].CompareTo("AndroidLevel3") == 0)
		{
			levelName = "AndroidLevel5";
		}
		else
		{
			D.Log("Can't raise quality further.");
			levelName = QualitySettings.names[ QualitySettings.GetQualityLevel() ];
		}

		D.Log("New quality Level: " + levelName);
		SaveNewQualityLevel(levelName);

		pendingHigherQuality = true;
		pendingLowerQuality = false;
	}

	void Update()
	{
		float currentFPS = 1 / Time.deltaTime;
		// make a cumulative FPS variable to prevent quality bouncing from MIN to Max
		cumulativeFPS = (cumulativeFPS * .99f) + (currentFPS * .01f);

		// Each frame adds 1% of the current rate. Starting from 35, a steady 15 fps takes about
		// 138 frames to drop below 20. The reset to 35 restarts that wait after each change.
		if (cumulativeFPS < 20)
		{
			LowerQuality();
			cumulativeFPS = 35;
		}
		else if (cumulativeFPS > 50)
		{
			RaiseQuality();
			cumulativeFPS = 35;
		}
	}
}
