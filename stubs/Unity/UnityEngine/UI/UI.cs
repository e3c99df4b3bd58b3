// Stand-in for UnityEngine.UI: Graphic, Image, Text, Selectable, Button, InputField, ColorBlock and GraphicRaycaster.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        public void Clear()
        {
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Graphic : UIBehaviour
    {
        [SerializeField] private Color _color = Color.white;

        public virtual Color color
        {
            get { return _color; }
            set { _color = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        // Nothing is drawn, so dirty marks and fades have no effect.
        public virtual void SetAllDirty()
        {
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetMaterialDirty()
        {
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            // Unity's Graphic fills the helper with a quad for its rect, but this stub only clears
            // it.
            vh.Clear();
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
        }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite _sprite;
        [SerializeField] private float _fillAmount = 1f;

        public Sprite sprite
        {
            get { return _sprite; }
            set { _sprite = value; }
        }

        public float fillAmount
        {
            get { return _fillAmount; }
            set { _fillAmount = Mathf.Clamp01(value); }
        }

        // Sprite pixels per unit over the canvas reference of 100.
        public float pixelsPerUnit
        {
            get { return _sprite != null ? _sprite.pixelsPerUnit / 100f : 1f; }
        }
    }

    public class Text : Graphic
    {
        [SerializeField] private string _text = "";

        public virtual string text
        {
            get { return _text; }
            set { _text = value ?? ""; }
        }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool _interactable = true;
        [SerializeField] private ColorBlock _colors = new ColorBlock { normalColor = Color.white };
        private Image _image;

        public bool interactable
        {
            get { return _interactable; }
            set { _interactable = value; }
        }

        public ColorBlock colors
        {
            get { return _colors; }
            set { _colors = value; }
        }

        // The target graphic: the Image on the same object unless one was set.
        public Image image
        {
            // Unity's getter has no fallback to GetComponent and returns null when no target
            // graphic is set.
            get { return _image != null ? _image : GetComponent<Image>(); }
            set { _image = value; }
        }

        /// <summary>
        /// Unity makes this object the EventSystem's current selection, but this stub changes
        /// nothing.
        /// </summary>
        public virtual void Select()
        {
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private readonly ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return _onClick; }
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string _text = "";
        private readonly OnChangeEvent _onValueChanged = new OnChangeEvent();
        private readonly SubmitEvent _onEndEdit = new SubmitEvent();

        public string text
        {
            get { return _text; }
            set
            {
                var newText = value ?? "";
                if (newText == _text)
                {
                    return;
                }
                _text = newText;
                _onValueChanged.Invoke(_text);
            }
        }

        public OnChangeEvent onValueChanged
        {
            get { return _onValueChanged; }
        }

        public SubmitEvent onEndEdit
        {
            get { return _onEndEdit; }
        }

        // There is no on-screen keyboard: focus changes nothing; the console's `type` ends edits.
        public void ActivateInputField()
        {
        }

        public void DeactivateInputField()
        {
        }
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }
}
