using UnityEngine;

public class CameraScaler : MonoBehaviour {

    public Camera[] cameras;

    void Awake() {
        // Layout targets a 9:16 portrait screen.
        float designRatio = 9.0f / 16.0f;

        // Calculate out the ratio difference
        float ratioDifference = (float)Screen.width / Screen.height / designRatio;

        // If the ratio difference between the device is less than 1
        // then resize the resolution to compensate for lower visible 
        // game area caused
        if (ratioDifference < 1) {
            // Only screens narrower than 9:16 are changed: at 9:18, ratioDifference is 0.889 and
            // orthographic size grows by 1.125 so the width still fits.
            foreach(Camera camera in cameras) {
                float cachedSize = camera.orthographicSize;
                float modifier = 1 / ratioDifference;
                camera.orthographicSize = cachedSize * modifier;
            }
        }
    }

	// Update is called once per frame
	void Update () {
	}
}
