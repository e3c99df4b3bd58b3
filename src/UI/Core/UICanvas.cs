using Red;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Core
{
    /// <summary>
    /// Shows a window by its stage: the Canvas and its raycaster are on unless the window is
    /// Closed. Windows stay active; they are hidden this way.
    /// </summary>
    public class UICanvas : MonoBehaviour
    {
        [SerializeField] private int _sortingOrder;

        private Canvas _canvas;
        private GraphicRaycaster _raycaster;

        public CUICanvas Contract { get; private set; }

        public int SortingOrder => _sortingOrder;

        private void Awake()
        {
            _canvas = GetComponent<Canvas>();
            if (_canvas == null)
                _canvas = gameObject.AddComponent<Canvas>();
            _raycaster = GetComponent<GraphicRaycaster>();
            if (_raycaster == null)
                _raycaster = gameObject.AddComponent<GraphicRaycaster>();

            _canvas.overrideSorting = true;
            _canvas.sortingOrder = _sortingOrder;

            Contract = this.GetOrCreate<CUICanvas>();
            Contract.State.Subscribe(Show);
        }

        private void Show(CanvasStage stage)
        {
            var visible = stage != CanvasStage.Closed;
            _canvas.enabled = visible;
            _raycaster.enabled = visible;
        }
    }
}
