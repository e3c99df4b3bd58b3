/*
 * MonoBehaviour with no fields or methods, so it can only be added to a GameObject as a component.
 */
using UnityEngine;
public class SortingLayerExposed : MonoBehaviour
{
}
