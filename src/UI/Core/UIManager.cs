using System;
using System.Collections.Generic;
using Red;
using UI.Core.ClientModels;
using UI.Core.Extensions;
using UI.Windows.LeaderboardWindow;
using UniRx;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Core
{
    /// <summary>
    /// Lives on the root Canvas above the windows. Hands out window contracts by their
    /// presenters, keeps the stack of open windows that asked for a shadow, with one dim shadow
    /// under each sorting layer in use, and closes the top one on the back key.
    /// </summary>
    public class UIManager : MonoBehaviour
    {
        [SerializeField] private Color _shadowColor = new Color(0f, 0f, 0f, 0.5f);

        private readonly List<CanvasHolder> _stack = new List<CanvasHolder>();
        private readonly Dictionary<int, Shadow> _shadows = new Dictionary<int, Shadow>();

        private CUIManager _contract;

        private void Awake()
        {
            _contract = this.GetOrCreate<CUIManager>();
            _contract.Manager = this;
            _contract.RequestShadowCommand.Subscribe(OnShadowRequest);
            // Registered in Awake: window requests made before this wait for it.
            App.UI.RegisterManager(_contract);
        }

        private async void Start()
        {
            // The leaderboard shows its room display itself; nothing else opens it.
            var leaderboard = await App.UI.ResolveWindow<CLeaderboardWindow>();
            leaderboard.Open();
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
                DismissTop();
        }

        internal async UniTask<T> ResolveWindow<T>()
            where T : RContract<T>, IWindow<T>, new()
        {
            var presenter = FindPresenter(typeof(T));
            if (presenter == null)
                throw new InvalidOperationException("UIManager: no presenter for " + typeof(T).Name);

            // A window object that never was active has not run Awake, so its presenter has not
            // bound yet. A woken window that sleeps while closed wakes when it opens.
            if (presenter.GetComponent<UICanvas>().Contract == null)
                presenter.gameObject.SetActive(true);

            var window = presenter.GetOrCreate<T>();
            if (window is IObservable<T> initialization)
                await initialization;
            return window;
        }

        private MonoBehaviour FindPresenter(Type contractType)
        {
            foreach (var behaviour in GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (behaviour is IPresenter presenter && presenter.ContractType == contractType)
                    return behaviour;
            }

            return null;
        }

        private UICanvas FindCanvas(CUICanvas contract)
        {
            foreach (var canvas in GetComponentsInChildren<UICanvas>(true))
            {
                if (canvas.Contract == contract)
                    return canvas;
            }

            return null;
        }

        private void OnShadowRequest(UIShadowRequest request)
        {
            var contract = request.Canvas;
            var stage = contract.State.Value;
            if (stage != CanvasStage.Opening && stage != CanvasStage.Opened)
                return;
            if (_stack.Exists(h => h.Contract == contract))
                return;

            var holder = new CanvasHolder {Canvas = FindCanvas(contract), Contract = contract};
            _stack.Add(holder);
            contract.OnClosed.Take(1).Subscribe(_ => Remove(holder));
            Refresh();
        }

        private void Remove(CanvasHolder holder)
        {
            if (_stack.Remove(holder))
                Refresh();
        }

        private void Refresh()
        {
            var layers = new HashSet<int>();
            foreach (var holder in _stack)
            {
                var layer = LayerOf(holder);
                layers.Add(layer);
                if (!_shadows.ContainsKey(layer))
                    _shadows.Add(layer, CreateShadow(layer));
            }

            foreach (var pair in _shadows)
                pair.Value.GameObject.SetActive(layers.Contains(pair.Key));

            _contract.StackSize.Value = _stack.Count;
        }

        private static int LayerOf(CanvasHolder holder)
        {
            return holder.Canvas != null ? holder.Canvas.SortingOrder : 0;
        }

        private Shadow CreateShadow(int layer)
        {
            var go = new GameObject("Shadow " + layer, typeof(RectTransform), typeof(Canvas), typeof(Image),
                typeof(GraphicRaycaster), typeof(Button));
            go.transform.SetParent(transform);
            go.GetComponent<RectTransform>().Stretch();

            var shadow = new Shadow
            {
                GameObject = go,
                Image = go.GetComponent<Image>(),
                Canvas = go.GetComponent<Canvas>()
            };
            shadow.Canvas.overrideSorting = true;
            // Just under the windows of its layer, above everything lower.
            shadow.Canvas.sortingOrder = layer - 1;
            shadow.Image.color = _shadowColor;
            go.GetComponent<Button>().onClick.AddListener(() => DismissTop(layer));
            return shadow;
        }

        /// <summary>
        /// Closes the most recently opened shadowed window, of the given layer if one is given.
        /// </summary>
        private void DismissTop(int? layer = null)
        {
            for (var i = _stack.Count - 1; i >= 0; i--)
            {
                var holder = _stack[i];
                if (layer.HasValue && LayerOf(holder) != layer.Value)
                    continue;

                if (holder.Contract.State.Value != CanvasStage.Opened)
                    return;

                var window = holder.Contract.Window;
                if (window == null)
                    holder.Contract.Close.Execute(false);
                else if (window.CanDismiss)
                    window.Dismiss();
                return;
            }
        }
    }
}
