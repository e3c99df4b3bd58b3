/*
 * Holds player settings stored in PlayerPrefs. CSettings exposes reactive toggles that start from
 * stored values and write later changes back. Its floating joystick, swapped controls and
 * controls-v2 outputs are true only while the tutorial is completed as well. BatterySavingHelper
 * tests a BatterySavingType against fixed thresholds. SettingsManager creates and registers
 * CSettings statically and wraps other keys such as the device id, access token, nickname and
 * cluster as static properties, while desiredServer, desiredRoom and desiredRoomType are plain
 * fields that are not stored.
 */
using System;
using Red;
using UniRx;
using UnityEngine;

public class CSettings : RContract<CSettings>
{
	private static string PINGFPS_KEY = "PingFps";
	private static string HANDBRAKE_KEY = "HandBrake";
	private static string FLOATJOYSTICK_KEY = "FloatingJoystick";
	private static string TUTORIAL_COMPLETE = "TutorialComplete";
	private static string CONTROLSWAP_KEY = "ControlSwap";
	private static string CONTROLSV2_KEY = "ControlsV2";
	private static string BATTERY = "Battery";

	public readonly ReactiveProperty<bool> PingFps;
	public readonly ReactiveProperty<bool> HandBrake;
	public readonly IReadOnlyReactiveProperty<bool> FloatingJoystick;
	public readonly IReadOnlyReactiveProperty<bool> SwapControls;
	public readonly IReadOnlyReactiveProperty<bool> ControlsV2;

	public readonly ReactiveProperty<BatterySavingType> BatterySaving;

	public readonly ReactiveProperty<bool> FloatingJoystickSwitch;
	public readonly ReactiveProperty<bool> SwapControlSidesSwitch;
	public readonly ReactiveProperty<bool> ControlsV2EnabledSwitch;
	public readonly ReactiveProperty<bool> TutorialCompleted;

	public CSettings() : base(null)
	{
		// A missing key reads as 0, so the battery setting defaults to the type whose value is 0
		// and every bool toggle below defaults to off.
		BatterySaving = new ReactiveProperty<BatterySavingType>((BatterySavingType) PlayerPrefs.GetInt(BATTERY));
		// Skip(1) drops the value replayed on subscribe, so loading a setting never writes it
		// straight back.
		BatterySaving
			.Skip(1)
			.DistinctUntilChanged()
			.Subscribe(b => PlayerPrefs.SetInt(BATTERY, (int) b));
		
		PingFps = new ReactiveProperty<bool>(PlayerPrefs.GetInt(PINGFPS_KEY) == 1);
		PingFps
			.Skip(1)
			.DistinctUntilChanged()
			.Subscribe(b => PlayerPrefs.SetInt(PINGFPS_KEY, b ? 1 : 0));

		HandBrake = new ReactiveProperty<bool>(PlayerPrefs.GetInt(HANDBRAKE_KEY) == 1);
		HandBrake
			.Skip(1)
			.DistinctUntilChanged()
			.Subscribe(b => PlayerPrefs.SetInt(HANDBRAKE_KEY, b ? 1 : 0));

		TutorialCompleted = new ReactiveProperty<bool>(PlayerPrefs.GetInt(TUTORIAL_COMPLETE) == 1);
		TutorialCompleted
			.Skip(1)
			.DistinctUntilChanged()
			.Subscribe(b => PlayerPrefs.SetInt(TUTORIAL_COMPLETE, b ? 1 : 0));

		FloatingJoystickSwitch = new ReactiveProperty<bool>(PlayerPrefs.GetInt(FLOATJOYSTICK_KEY) == 1);
		FloatingJoystickSwitch
			.Skip(1)
			.DistinctUntilChanged()
			.Subscribe(b => PlayerPrefs.SetInt(FLOATJOYSTICK_KEY, b ? 1 : 0));

		// True only while both inputs are true: with the switch on but the tutorial not done it is
		// false, and it turns true when TutorialCompleted does.
		FloatingJoystick = FloatingJoystickSwitch
			.CombineLatest(TutorialCompleted, (f, t) => f && t)
			.ToReactiveProperty();

		SwapControlSidesSwitch = new ReactiveProperty<bool>(PlayerPrefs.GetInt(CONTROLSWAP_KEY) == 1);
		SwapControlSidesSwitch
			.Skip(1)
			.DistinctUntilChanged()
			.Subscribe(b => PlayerPrefs.SetInt(CONTROLSWAP_KEY, b ? 1 : 0));

		SwapControls = SwapControlSidesSwitch
			.CombineLatest(TutorialCompleted, (sw, t) => sw && t)
			.ToReactiveProperty();
		
		ControlsV2EnabledSwitch = new ReactiveProperty<bool>(PlayerPrefs.GetInt(CONTROLSV2_KEY) == 1);
		ControlsV2EnabledSwitch
			.Skip(1)
			.DistinctUntilChanged()
			.Subscribe(b => PlayerPrefs.SetInt(CONTROLSV2_KEY, b ? 1 : 0));
		
		ControlsV2 = ControlsV2EnabledSwitch
			.CombineLatest(TutorialCompleted, (sw, t) => sw && t)
			.ToReactiveProperty();
	}
}

public static class BatterySavingHelper
{
	public static bool IsDeformationEnabled(BatterySavingType type)
	{
		// Each check is true only for types below its threshold value; a type at or above
		// DeformationDisabled turns deformation off.
		return type < BatterySavingType.DeformationDisabled;
	}

	public static bool IsFoodEffectsEnabled(BatterySavingType type)
	{
		return type < BatterySavingType.FoodEffectsDisabled;
	}

	public static bool IsHighFps(BatterySavingType type)
	{
		return type < BatterySavingType.FrameRateLimit;
	}
}

public class SettingsManager
{
	public static readonly CSettings Reactive;
	private static string BACKGROUND_KEY = "Back";
	private static string LANGUAGE_KEY = "Language";
	private static string CLUSTER_KEY = "DesiredCluster";
	private static string NICKNAME_KEY = "nickname";
	private static string UUID_KEY = "UUID";
	private static string USER_ACCESS_TOKEN = "UserAccessToken";
	private static string TUTORIAL_FIRST_START = "TutorialFirstStart";

	public static string VideoAdsSystem;

	/// <summary>
	/// Runs on first use of SettingsManager, so CSettings is built and registered with App.Common
	/// before any member is read.
	/// </summary>
	static SettingsManager() {
		Reactive = new CSettings();
		App.Common.Register(Reactive);
	}

	public static string uniqueDeviceId
	{
		get
		{
			// A stored id is reused; otherwise the device identifier is used, or a random GUID on
			// WebGL or when that identifier is empty, and the result is saved at once so later
			// reads return the same id.
			string deviceId = PlayerPrefs.GetString(UUID_KEY, null);
			if (!string.IsNullOrEmpty(deviceId))
			{
				return deviceId;
			}
			deviceId = SystemInfo.deviceUniqueIdentifier;
			if (Application.platform == RuntimePlatform.WebGLPlayer || string.IsNullOrEmpty(deviceId))
			{
				deviceId = Guid.NewGuid().ToString();
			}
			PlayerPrefs.SetString(UUID_KEY, deviceId);
			PlayerPrefs.Save();
			return deviceId;
		}
	}

	public static string userAccessToken
	{
		get
		{
			return PlayerPrefs.GetString(USER_ACCESS_TOKEN, string.Empty);
		}
		set
		{
			PlayerPrefs.SetString(USER_ACCESS_TOKEN, value);
		}
	}

	public static string currentAccessToken
	{
		get
		{
			// Falls back to the device id when no user token is stored, so this value is never
			// empty.
			return string.IsNullOrEmpty(userAccessToken) ? uniqueDeviceId : userAccessToken;
		}
	}

	public static bool tutorialFirstStart
	{
		get
		{
			// The default of 1 makes a missing key count as a first start.
			return PlayerPrefs.GetInt(TUTORIAL_FIRST_START, 1) == 1;
		}
		set
		{
			PlayerPrefs.SetInt(TUTORIAL_FIRST_START, value ? 1 : 0);
		}
	}

	public static string nick
	{
		get
		{
			return PlayerPrefs.GetString(NICKNAME_KEY, string.Empty);
		}
		set
		{
			PlayerPrefs.SetString(NICKNAME_KEY, value);
		}
	}

	public static Back back
	{
		get
		{
			return (Back)PlayerPrefs.GetInt(BACKGROUND_KEY);
		}
		set
		{
			PlayerPrefs.SetInt(BACKGROUND_KEY, (int)value);
		}
	}

	public static ClusterType desiredCluster
	{
		get
		{
			// When the stored value is ClusterType.none, the cluster comes from the system
			// language; that choice is not stored, so it is worked out again on each read until a
			// value is set.
			ClusterType clusterType = (ClusterType)PlayerPrefs.GetInt(CLUSTER_KEY);
			if (clusterType == ClusterType.none)
			{
				clusterType = selectCluster();
			}
			return clusterType;
		}
		set
		{
			PlayerPrefs.SetInt(CLUSTER_KEY, (int)value);
		}
	}

	/// <summary>
	/// Plain statics, not written to PlayerPrefs; ServersListPanel.ClickPlay fills them along with
	/// desiredCluster.
	/// </summary>
	public static int desiredServer;

	public static int desiredRoom;

	public static RoomType desiredRoomType;

	private static ClusterType selectCluster()
	{
		// Russian, Ukrainian and Belarusian map to ru, English to en, and any other language, such
		// as German, to eu.
		switch (Application.systemLanguage)
		{
		case SystemLanguage.Russian:
		case SystemLanguage.Ukrainian:
		case SystemLanguage.Belarusian:
			return ClusterType.ru;
		case SystemLanguage.English:
			return ClusterType.en;
		default:
			return ClusterType.eu;
		}
	}

	public static void Save()
	{
		PlayerPrefs.Save();
	}

	private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// Whole seconds since the Unix epoch in UTC; the cast drops the fractional part.
	/// </summary>
	public static int GetGMTInSec()
	{
		return (int)(DateTime.UtcNow - UnixEpoch).TotalSeconds;
	}
}
