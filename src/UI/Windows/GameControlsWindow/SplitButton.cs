/*
 * Implements a second control button whose behaviour depends on ControlsV2. With ControlsV2 on, a
 * click executes SplitCommand unless split events are suppressed. With it off, a click flips
 * SplitButtonMode between Split and Shoot unless the switch button is suppressed. The sprite shows
 * SplitSprite when ControlsV2 is on or the mode is Split, and ShootMassSprite otherwise. Its
 * position mirrors when controls are swapped, using the same rule as FeedButton.
 */
using Red;
using UI.Controls;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Windows.GameControlsWindow
{
	public class SplitButton : MonoBehaviour, IPointerClickHandler
	{
		public Sprite SplitSprite;

		public Sprite ShootMassSprite;
		
		private Image _image;

		private RectTransform _rt;

		private Vector2 _initialPos;
		private Vector2 _swappedPos;

		/// <summary>
		/// Caches the latest ControlsV2 value so the click handler can branch without reading
		/// settings.
		/// </summary>
		private bool _v2Enabled;

		private CGameControlsWindow _contract;

		public void AwakeConstruct(RContainer context)
		{
			_contract = context.Resolve<CGameControlsWindow>();
			_image = GetComponent<Image>();
			_rt = _image.rectTransform;
			_initialPos = _image.rectTransform.anchoredPosition;
			_swappedPos = new Vector2(-_initialPos.x, _initialPos.y);

			var settings = App.Common.Resolve<CSettings>();
			settings.SwapControls.Subscribe(RefreshSwappedPosition);
			settings.ControlsV2.Subscribe(e => _v2Enabled = e);

			settings.ControlsV2
				.CombineLatest(_contract.SplitButtonMode,
					(v2, mode) =>
					{
						// Example: with ControlsV2 off and the mode at Shoot, ShootMassSprite is
						// shown. Turning ControlsV2 on switches the sprite to SplitSprite
						// regardless of mode.
						if (v2 || mode == ButtonModeType.Split) return SplitSprite;
						return ShootMassSprite;
					})
				.Subscribe(sprite => _image.sprite = sprite);
		}

		private void RefreshSwappedPosition(bool swapped)
		{
			_rt.anchoredPosition = swapped ? _swappedPos : _initialPos;

			// A positive x is anchored bottom-left, and zero or negative x bottom-right.
			if (_rt.anchoredPosition.x > 0)
			{
				_rt.anchorMin = _rt.anchorMax = new Vector2(0, 0);
				return;
			}

			_rt.anchorMin = _rt.anchorMax = new Vector2(1, 0);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (!_v2Enabled)
			{
				if (_contract.SuppressSwitchButton.Value) return;
				// Toggles the mode: Shoot becomes Split, and Split becomes Shoot. The sprite
				// subscription above then updates the image.
				_contract.SplitButtonMode.Value = _contract.SplitButtonMode.Value == ButtonModeType.Shoot
					? ButtonModeType.Split
					: ButtonModeType.Shoot;
			}
			else
			{
				if (_contract.SuppressSplitEvents.Value) return;
				_contract.SplitCommand.Execute();
			}
		}
	}
}
