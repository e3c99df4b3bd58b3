/*
 * Raises a GameObject above other UI by giving it its own sorting Canvas and raycaster, and
 * removes both again.
 */
using UnityEngine;
using UnityEngine.UI;

public static class GameObjectExtensions
{
	public static void OverlayOn(this GameObject gameObj, int order)
	{
		Canvas gameObjCanvas = gameObj.AddComponent<Canvas>();
		// A null Canvas is taken to mean the object already has one, and then nothing else is
		// changed.
		if (gameObjCanvas == null)
		{
			Debug.LogError(string.Format("{0} is already on overlay", gameObj.name));
			return;
		} 
		
		gameObjCanvas.overrideSorting = true;
		gameObjCanvas.sortingLayerName = "UI";
		gameObjCanvas.sortingOrder = order;
		gameObj.AddComponent<GraphicRaycaster>();
	}

	public static void OverlayOff(this GameObject gameObj)
	{
		// The raycaster is removed before the Canvas it depends on, and each removal is skipped
		// when that component is absent.
		GraphicRaycaster raycaster = gameObj.GetComponent<GraphicRaycaster>();
		if (raycaster != null) Object.Destroy(raycaster);

		Canvas gameObjCanvas = gameObj.GetComponent<Canvas>();
		if (gameObjCanvas != null) Object.Destroy(gameObjCanvas);
	}

}
