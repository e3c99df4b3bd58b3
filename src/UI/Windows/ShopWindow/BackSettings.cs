using UnityEngine;
using System;
using UnityEngine.EventSystems;

namespace UI.Windows.ShopWindow
{
	/// <summary>
	/// Makes a clickable item that raises OnClick with its backType. The event starts with an empty
	/// handler, so raising it never meets a null delegate.
	/// </summary>
	public class BackSettings : MonoBehaviour , IPointerClickHandler
	{
		public Back backType;
		public Material material;

		public event Action<Back> OnClick = (back) => { };

		public void OnPointerClick(PointerEventData eventData)
		{
			OnClick(backType);
		}
	}
}
