/*
 * Animates coins flying from a spot in the battle to the coin counter in the UI, crediting one
 * coin per arrival. Awake fills a pool of ten coin objects. AddCoins converts a world position to
 * canvas coordinates, and SpawnOne takes coins from the front of the pool, scales each in, moves
 * it to the target and returns it to the back. When the pool is empty the coin is credited at once
 * without animation, so each requested coin is credited either way.
 */
using System.Collections.Generic;
using DG.Tweening;
using UI.Windows.ButtonsWindow;
using UniRx;
using UnityEngine;


public class CoinsManager : MonoBehaviour
{
    public GameObject coinPrefab;
    public Camera BattleCamera;
    public Camera UICamera;

    private readonly LinkedList<GameObject> _coins = new LinkedList<GameObject>();
    private RectTransform _coinsTarget;
    
    private static CoinsManager _instance;
    private static RectTransform _canvasRoot;
    
    /// <summary>
    /// _instance is set only after the window resolves, so AddCoins must not be called before this
    /// completes.
    /// </summary>
    private async void Awake() {
        var window = await App.UI.ResolveWindow<CButtonsWindow>();
        window.CoinsTarget.Subscribe(a => _coinsTarget = a);
        _instance = this;
        _canvasRoot = transform.root.GetComponent<RectTransform>();
        for (int i = 0; i < 10; i++) {
            var coin = Instantiate(coinPrefab);
            coin.transform.SetParent(transform);
            coin.transform.localScale = Vector3.one;
            coin.SetActive(false);
            _coins.AddLast(coin);
        }
    }

    public static void AddCoins(int count, Vector3 blobPosition) {
        var screenPos = _instance.BattleCamera.WorldToScreenPoint(blobPosition);
        var rectPos = ConvertScreenToRect(screenPos);
        for (int i = 0; i < count; i++) {
            _instance.SpawnOne(rectPos);
        }
    }

    private void SpawnOne(Vector2 rectPosition) {
        if (_coins.Count == 0) {
            GameBoard.accInfo.coins++;
            return;
        }
        var coin = _coins.First.Value;
        _coins.RemoveFirst();
        coin.transform.localScale = Vector3.zero;
        coin.gameObject.SetActive(true);
        var rt = coin.GetComponent<RectTransform>();
        rt.anchoredPosition = rectPosition;
        // Each coin gets its own delay of 0 to 0.5 s so a batch spreads out; the move starts once
        // the 0.1 s scale-in ends.
        float delay = Random.Range(0f, 0.5f);
        coin.transform.DOScale(Vector3.one, 0.1f).SetDelay(delay).SetEase(Ease.Linear);
        coin.transform.DOMove(_coinsTarget.position, 0.3f, false).SetDelay(0.1f + delay).SetEase(Ease.InSine).OnComplete(() => {
            coin.gameObject.SetActive(false);
                GameBoard.accInfo.coins++;
                _coins.AddLast(coin);
            });
    }

    /// <summary>
    /// Gives the screen point in the canvas root's local space, using the UI camera.
    /// </summary>
    private static Vector2 ConvertScreenToRect(Vector2 pos)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_canvasRoot, pos, _instance.UICamera, out var rectPosition);
        return rectPosition;
    }
}
