// Stand-in for Sirenix.OdinInspector: inspector attributes as no-ops and SerializedMonoBehaviour.
using System;

namespace Sirenix.OdinInspector
{
    public enum InlineEditorModes
    {
        SmallPreview
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class BoxGroupAttribute : Attribute
    {
        /// <summary>
        /// These attribute constructors drop their arguments, while Odin's keep them for the
        /// inspector.
        /// </summary>
        public BoxGroupAttribute(string group, bool showLabel = true, bool centerLabel = false, int order = 0)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class FoldoutGroupAttribute : Attribute
    {
        public FoldoutGroupAttribute(string groupName, bool expanded = false, int order = 0)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class RequiredAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ReadOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ShowInInspectorAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class SceneObjectsOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class AssetsOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class InfoBoxAttribute : Attribute
    {
        public InfoBoxAttribute(string message)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ValidateInputAttribute : Attribute
    {
        public ValidateInputAttribute(string condition)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class InlineEditorAttribute : Attribute
    {
        public float PreviewHeight;
        public bool Expanded;

        public InlineEditorAttribute(InlineEditorModes inlineEditorMode)
        {
        }
    }

    /// <summary>
    /// Adds nothing here; Odin's version also serializes fields Unity cannot, such as dictionaries.
    /// </summary>
    public class SerializedMonoBehaviour : UnityEngine.MonoBehaviour
    {
    }
}
