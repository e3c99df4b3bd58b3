/*
 * Shows and hides a UI window by sliding it vertically and fading its CanvasGroup with DOTween
 * tweens. ShowWindow and HideWindow act only when the state actually changes, and isHidden flips
 * immediately. IsShowComplete turns true only when a show has finished, and turns false only when
 * an animated hide has finished.
 */
using DG.Tweening;
using ExEvent;
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
[RequireComponent(typeof(RectTransform))]
public class BasicWindow : EventBehaviour
{
  public bool isHidden = false;

  /// <summary>
  /// An animated show starts 60 units above the anchor and moves down to zero. An animated hide
  /// moves from the current position to 60 units below.
  /// </summary>
  private Vector3 _showPositionStart = new Vector3(0, 60, 0);
  private Vector3 _hidePositionEnd   = new Vector3(0, -60, 0);

  private bool _showCompleteFlag = false;

  private CanvasGroup   _canvasGroup;
  private RectTransform _rectTransform;

  public bool IsShowComplete{
    get{ return _showCompleteFlag; }
  }

  protected override void Awake()
  {
    base.Awake();

    _canvasGroup   = GetComponent<CanvasGroup>();
    _rectTransform = GetComponent<RectTransform>();
  }

  public virtual void ShowWindow(bool now = false)
  {
    // An inactive GameObject counts as hidden even when isHidden is false, so a window disabled
    // elsewhere can still be shown.
    if (isHidden || !gameObject.activeSelf)
    {
      isHidden = false;

      if (now)
      {
        // Stops a running hide, so its fade and its OnHideComplete cannot undo this show.
        _rectTransform.DOKill();
        _canvasGroup.DOKill();
        _canvasGroup.alpha = 1;
        gameObject.SetActive(true);
        _rectTransform.anchoredPosition = Vector3.zero;
        _showCompleteFlag = true;
      }
      else
      {
        //hide
        _rectTransform.anchoredPosition = _showPositionStart;
        _canvasGroup.alpha = 0;

        gameObject.SetActive(true);

        // show
        _rectTransform.DOKill();
        _rectTransform.DOAnchorPos3D(Vector3.zero, 0.2f).SetEase(Ease.OutSine).OnComplete(OnShowComplete);
        _canvasGroup.DOFade(1, 0.2f);
      }
    }
  }

  public virtual void HideWindow(bool now = false)
  {
    // An immediate hide only deactivates the object and leaves _showCompleteFlag as it was.
    if (!isHidden)
    {
      isHidden = true;

      if (now)
      {
        gameObject.SetActive(false);
      }
      else
      {
        _rectTransform.DOKill();
        _rectTransform.DOAnchorPos3D(_hidePositionEnd, 0.2f).SetEase(Ease.InSine).OnComplete(OnHideComplete);
        _canvasGroup.DOFade(0, 0.2f);
      }
    }
  }

  /// <summary>
  /// Runs only when the hide tween finishes, and a later ShowWindow kills that tween first.
  /// </summary>
  private void OnHideComplete()
  {
    gameObject.SetActive(false);
    _showCompleteFlag = false;
  }

  private void OnShowComplete()
  {
    _showCompleteFlag = true;
  }
}
