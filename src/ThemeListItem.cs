/*
 * Public button and index fields for one entry of a theme list.
 */
using UnityEngine;
using UnityEngine.UI;

public class ThemeListItem : MonoBehaviour
{
	public Button button;
	public int index;
}
