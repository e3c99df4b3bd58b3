/*
 * A static spinner overlay: Show and Hide toggle the single instance, which rotates its image
 * while active.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingPopup : MonoBehaviour
{
	public static LoadingPopup instance;

	public Image toRotate;

	void Awake()
	{
		instance = this;
		GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		// The popup deactivates right after registering, so it starts hidden and Update runs only
		// between Show and Hide. Show needs this Awake to have run.
		gameObject.SetActive(false);
	} //———————————————————

	private void Update()
	{
		// Turns 150 degrees per second, scaled by frame time; the negative z turns it clockwise on
		// screen.
		toRotate.transform.Rotate(new Vector3(0, 0, -150.0f * Time.deltaTime));
	} //———————————————————

	public static void Show()
	{
		instance.gameObject.SetActive(true);
	} //———————————————————

	public static void Hide()
	{
		instance.gameObject.SetActive(false);
	} //———————————————————
}
