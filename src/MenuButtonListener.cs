/*
 * Plays the menu click sound through AudioManager when a pointer presses this element; release
 * does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MenuButtonListener : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
	
	public void OnPointerDown(PointerEventData eventData)
	{
		AudioManager.Instance.PlayButtonClick ();
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		
	}
}
