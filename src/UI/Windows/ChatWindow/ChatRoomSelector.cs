/*
 * A clickable room tab that holds one cluster value, set in the inspector, and raises OnClick with
 * that value when clicked.
 */
namespace UI.Windows.ChatWindow
{
    using System;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.Serialization;

    public class ChatRoomSelector : MonoBehaviour, IPointerClickHandler
    {
        [FormerlySerializedAs("room")]
        [SerializeField] private ClusterType _cluster;

        /// <summary>
        /// The empty default handler lets the click path invoke the event without a null check.
        /// </summary>
        public event Action<ClusterType> OnClick = (cluster) => { };

        public ClusterType Cluster => _cluster;

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            OnClick(_cluster);
        }
    }
}
