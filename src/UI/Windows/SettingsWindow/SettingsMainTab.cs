/*
 * Implements the main settings tab. Awake fills the battery-saving dropdown with four translated
 * options and listens for changes. Start resolves CSettings, binds each toggle to its settings
 * switch, and shows the stored battery-saving level. The dropdown index and BatterySavingType are
 * converted by plain casts in both directions, so the option order here must match the enum's
 * numeric order.
 */
using System.Collections.Generic;
using MiriZa.SDK.Localization;
using Managers;
using Sirenix.OdinInspector;

using UI.Controls;
using UnityEngine;
using TMPro;

namespace UI.Windows.SettingsWindow
{
	public class SettingsMainTab : MonoBehaviour
	{
		[BoxGroup("Toggles")] [Required] [SerializeField] private ToggleBehaviour _pingFps;

		[BoxGroup("Toggles")] [Required] [SerializeField] private ToggleBehaviour _handBrake;
		
		[BoxGroup("Toggles")] [Required] [SerializeField] private ToggleBehaviour _floatingJoystick;
		
		[BoxGroup("Toggles")] [Required] [SerializeField] private ToggleBehaviour _controlsV2;

		[BoxGroup("Toggles")] [Required] [SerializeField] private ToggleBehaviour _swapControls;


		[BoxGroup("Dropdowns")] [Required] [SerializeField] private TMPro.TMP_Dropdown _batterySaving;

		private CSettings _settings;

		private void Awake()
		{
			// The order is none, low, medium, maximum. Index 0 is none and index 3 is maximum.
			var options = new List<TMP_Dropdown.OptionData>();
			options.Add(new TMP_Dropdown.OptionData(TranslationManager.GetTranslation("settingswindow.battery.none")));
			options.Add(new TMP_Dropdown.OptionData(TranslationManager.GetTranslation("settingswindow.battery.low")));
			options.Add(new TMP_Dropdown.OptionData(TranslationManager.GetTranslation("settingswindow.battery.medium")));
			options.Add(new TMP_Dropdown.OptionData(TranslationManager.GetTranslation("settingswindow.battery.maximum")));

			_batterySaving.options = options;

			_batterySaving.onValueChanged.AddListener(OnBatterySaving);
		}

		private void Start()
		{
			_settings = App.Common.Resolve<CSettings>();

			_pingFps.BindTo(_settings.PingFps);
			_handBrake.BindTo(_settings.HandBrake);
			_floatingJoystick.BindTo(_settings.FloatingJoystickSwitch);
			_controlsV2.BindTo(_settings.ControlsV2EnabledSwitch);
			_swapControls.BindTo(_settings.SwapControlSidesSwitch);

			// Selects the option whose index equals the enum's numeric value. A stored value of 2
			// selects the third option, "medium".
			_batterySaving.value = (int) _settings.BatterySaving.Value;
		}

		private void OnBatterySaving(int itemId)
		{
			// Converts the chosen index back into the enum. Picking the fourth option stores
			// (BatterySavingType)3.
			_settings.BatterySaving.Value = (BatterySavingType) itemId;
		}
	}
}
