/*
 * Declares a response list container and a singleton UI marker that flashes at a world position.
 * Show converts the point to screen space through the battle camera, then into the root canvas's
 * local space through the UI camera. It then fades the graphic to transparent over 0.6 s and
 * deactivates it on completion.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;
using Managers;

public class VKResponseObject {
	public List<Dictionary<string, object>> response = new List<Dictionary<string, object>>();
}

public class TutorialClickWarning : MonoBehaviour {

	private static TutorialClickWarning instance;
	public static TutorialClickWarning Instance { get { return instance; } }
	private Color _baseColor;
	private Graphic _graphicComponent;
	private RectTransform _canvasRoot;
    private CCameraManager _cameraManager;

    /// <summary>
    /// Instance and the graphic are set immediately, but _cameraManager stays null until
    /// ResolveAsync completes, and Show needs it.
    /// </summary>
    private async void Awake() {
		instance = this;
		_graphicComponent = GetComponent<Graphic>();
		_baseColor = _graphicComponent.color;
		_canvasRoot = transform.root.GetComponent<RectTransform>();
        _cameraManager = await App.Common.ResolveAsync<CCameraManager>();
	}

	private void Hide() {
		gameObject.SetActive(false);
	}

	public void Show(Vector3 worldPosition) {
		gameObject.SetActive(true);
		// Killing running tweens first lets a repeated Show restart the fade from the base color,
		// so an older OnComplete cannot hide the marker early.
		_graphicComponent.DOKill();


		var screenPos = _cameraManager.BattleCamera.Value.WorldToScreenPoint(worldPosition);
		_graphicComponent.rectTransform.anchoredPosition = ConvertScreenToRect(screenPos);
		_graphicComponent.color = _baseColor;
		_graphicComponent.DOColor(new Color(0, 0, 0, 0), 0.6f).OnComplete(Hide);
	}

	private Vector2 ConvertScreenToRect(Vector2 pos) {
		Vector2 result;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_canvasRoot, pos, _cameraManager.UICamera.Value, out result);
		return result;
	}
}
