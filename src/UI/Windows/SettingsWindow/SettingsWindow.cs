/*
 * Acts as the presenter for the settings window. Awake gets or creates the contract, registers it
 * in a private container, and shows one of two help panels depending on ControlsV2. Start hands
 * the container to the tab manager, hides the restore button, and wires each language button to
 * switch the language and move the selector image. The selector starts on the current language.
 * Each time the window is enabled, it refreshes the device id and account level texts and hides
 * the WebGL help.
 */
using Managers;
using Red;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using MiriZa.SDK.Localization;
using UI.Core;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Windows.SettingsWindow
{
	public class SettingsWindow : SerializedMonoBehaviour, IPresenter
	{
		#region components

		[BoxGroup("Components")] [SerializeField] [Required] private SettingsTabManager _settingsTabManager;

		[BoxGroup("Components")] [SerializeField] [Required] private GameObject _helpWebGl;

		[BoxGroup("Components")] [SerializeField] [Required] private Image _langSelector;
		
		[BoxGroup("Components")] [SerializeField] [Required] private Button _restoreButton;
		
		[BoxGroup("Components")] [SerializeField] [Required] private GameObject _help1;
		
		[BoxGroup("Components")] [SerializeField] [Required] private GameObject _help2;

		[BoxGroup("Components")] [SerializeField] [Required] private Text _deviceId;

		[BoxGroup("Components")] [SerializeField] [Required] private Text _accountLevel;

		[BoxGroup("Components")] [SerializeField] [Required] private Text _appVersion;
		
		[SerializeField] private List<LanguageButton> _langs = new List<LanguageButton>();
		#endregion
		
		public System.Type ContractType { get { return typeof(CSettingsWindow); } }


		private CSettingsWindow _contract;

		private readonly RContainer _windowContainer = new RContainer();
		private readonly CompositeDisposable _dispose = new CompositeDisposable();

		private void Awake()
		{
			_contract = this.GetOrCreate<CSettingsWindow>();
			_windowContainer.Register(_contract);

			Bind();
		}

		private void Bind()
		{
			App.Common.Resolve<CSettings>().ControlsV2.Subscribe(b =>
			{
				// _help1 is shown for the classic controls and _help2 for ControlsV2. Exactly one
				// of them is visible at a time.
				_help1.SetActive(!b);
				_help2.SetActive(b);
			}).AddTo(_dispose);
		}

		private void OnDestroy()
		{
			_dispose.Clear();
		}

		private void Start()
		{
			_settingsTabManager.StartConstruct(_windowContainer);

			_restoreButton.gameObject.SetActive(false);
			// The listener is attached even though the button is hidden here, so it only acts if
			// something reactivates the button.
			_restoreButton.onClick.AddListener(() => PurchaseManager.Instance.Restore());

			var lang = TranslationManager.Language;
			foreach (var button in _langs)
			{
				// Each iteration's button is captured by its own closure, so every listener sets
				// its own language and moves the selector onto itself.
				button.onClick.AddListener(() => {
					TranslationManager.SetLanguage(button.langId);
					_langSelector.transform.position = button.transform.position;
				});
				// Places the selector on the button for the language active at startup. If no
				// button matches, the selector keeps its scene position.
				if (button.langId == lang)
					_langSelector.transform.position = button.transform.position;
			}
			
			
			// Resets the window's anchored offset to zero so it sits exactly at its anchors.
			GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
			
			_appVersion.text = "App version: " + CurrentBundleVersion.version;
		}

		private void OnEnable()
		{
			_deviceId.text = GameBoard.PlayerId.ToString();
			// Uses the translated text as a format string, with the account level as its argument.
			_accountLevel.text = string.Format(Legacy_TranslationManager.GetTranslation("@Accounts_CurrentLevel"), GameBoard.accInfo.level);
			SetupHelpTexts();
		}
		
		public void Close()
		{
			_contract.Close();
		}

		private void SetupHelpTexts()
		{
			_helpWebGl.SetActive(false);
		}
	}
}
