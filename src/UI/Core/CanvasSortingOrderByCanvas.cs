/*
 * On each enable, sets this object's Canvas sorting order to a reference canvas's order plus a
 * fixed offset, first filling in any unset canvas references. For example, a reference order of 10
 * and a relative order of 2 give 12.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace UI.Core
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasSortingOrderByCanvas : MonoBehaviour
    {
        [SerializeField] private int _relativeOrder = 0;
        [Tooltip("If null then will search in parents")] 
        [FormerlySerializedAs("_parentCanvas")]
        [SerializeField] private Canvas _referenceCanvas;
        [Tooltip("If null then will search in current object")]
        [SerializeField] private Canvas _thisCanvas;


        private void OnEnable()
        {
            if (_referenceCanvas == null)
            {
                // The search starts at the parent because GetComponentInParent also checks the
                // object itself, which would return this object's own required Canvas.
                _referenceCanvas = transform.parent.GetComponentInParent<Canvas>();
            }

            if (_thisCanvas == null)
            {
                _thisCanvas = GetComponent<Canvas>();
            }

            // Found references stay in the fields, so later enables reuse them and do not search
            // again.
            _thisCanvas.sortingOrder = _referenceCanvas.sortingOrder + _relativeOrder;
        }
    }
}
