using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GUtils
{
    private const float inchToCm = 2.54f;
    private const float _dragThresholdCM = 0.5f;

    /// <summary>
    /// Gets the drag threshold.
    /// </summary>
    /// <value>The drag threshold.</value>
    public static float DragThreshold {
        get {
            // Half a centimetre in pixels: at 320 dpi, 0.5 * 320 / 2.54 is about 63 px.
            return _dragThresholdCM * Screen.dpi / inchToCm;
        }
    }

    /// <summary>
    /// Sets threshold for the event system passed as parameter
    /// </summary>
    /// <param name="eventSystem">Event system.</param>
    public static void SetDragThreshold(EventSystem eventSystem)
    {
        // Screen.dpi can be 0 on some devices; the event system then keeps its own threshold.
        if (eventSystem != null && Screen.dpi > 0)
        {
            eventSystem.pixelDragThreshold = (int)(_dragThresholdCM * Screen.dpi / inchToCm);
        }
    }
}
