/*
 * Captures the screen to a JPG file in external storage and passes it to Android's share sheet,
 * and also opens a page link. ScreenshotEncodeAndShare first checks the write-storage permission.
 * When it is missing, it requests it and sets doShare, and OnApplicationFocus retries with the
 * stored score once focus returns and the permission is granted. UploadPNGAndShare captures only
 * while hasSavedPng is false, so repeated shares reuse the saved file until Reset clears the flag.
 * ShareImageAndroid then sends an intent that points at that file through a FileProvider uri.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using System;

public class ShareHandler : MonoBehaviour {

    /// <summary>
    /// Raised before and after the pixel read in UploadPNGAndShare; each is followed by a wait for
    /// the end of the frame.
    /// </summary>
    public event System.Action screenShotStartEvent;
    public event System.Action screenShotEndEvent;
	public Camera shareCamera;

	public const string IMAGE_NAME = "fourblocks";

    private string APP_NAME;
    private string PACKAGE_ID;
    private bool hasSavedPng;
    public bool HasSavedPng { get { return hasSavedPng; } set { hasSavedPng = value; } }
    private float score;
    private bool doShare;
    private string savePath;

    void Awake ()
	{
        // The path is built once from the external storage root plus IMAGE_NAME and .jpg, so every
        // capture targets the same file.
        savePath = getExternalAndroidPath();
        APP_NAME = Application.productName;
        PACKAGE_ID = Application.identifier;
    }

    public void Reset()
    {
        hasSavedPng = false;
    }

    private string getExternalAndroidPath()
    {
        AndroidJavaClass jc = new AndroidJavaClass("android.os.Environment");
        AndroidJavaObject path = jc.CallStatic<AndroidJavaObject>("getExternalStorageDirectory");
        string absolutePath = path.Call<string>("getPath");
        return absolutePath + "/" + IMAGE_NAME + ".jpg";
    }

    private void ShareImage()
    {
        StartCoroutine("ShareImageAndroid");
    }

    private IEnumerator UploadPNGAndShare()
    {
        if (!hasSavedPng)
        {
            if (screenShotStartEvent != null)
            {
                screenShotStartEvent();
            }

            // ReadPixels has to run after rendering has finished, so the read waits for the end of
            // the frame; it copies the full screen starting at the bottom-left corner.
            yield return new WaitForEndOfFrame();

            int width = Screen.width;
            int height = Screen.height;

            Texture2D mScreenImage = new Texture2D(width, height, TextureFormat.RGB24, false);
            mScreenImage.ReadPixels(new Rect(0, 0, width, height), 0, 0);

            if (screenShotEndEvent != null)
            {
                screenShotEndEvent();
            }

            yield return new WaitForEndOfFrame();

            mScreenImage.Apply();
            byte[] bytes = mScreenImage.EncodeToJPG();

            Destroy(mScreenImage);


            // Any earlier file at savePath is removed and replaced with the new JPG bytes.
            File.Delete(savePath);
            File.WriteAllBytes(savePath, bytes);

            // Set only after the write succeeds; an exception from File stops the coroutine before
            // both the flag and the share.
            hasSavedPng = true;

            DestroyImmediate(mScreenImage);
            mScreenImage = null;
            Resources.UnloadUnusedAssets();
        }

        ShareImage();
    }

    public void ScreenshotEncodeAndShare(float score)
    {
        if (CheckRequestPermission())
        {
            // The score is kept only so that a retry from OnApplicationFocus can pass it again.
            this.score = score;
            StartCoroutine("UploadPNGAndShare");
        }
        else
        {
            // The permission has just been requested, so the share waits until the app regains
            // focus.
            doShare = true;
        }
    }

    private IEnumerator ShareImageAndroid()
    {
        // Any exception from the Java bridge is logged and the coroutine still ends normally, so a
        // failed share has no other effect.
        try
        {
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = GetShareIntent(intentClass);
            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject unityActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            unityActivity.Call("startActivity", intentObject);
        }
        catch (System.Exception e)
        {
            Debug.Log("" + e.Message);
        }

        yield return null;
    }

    private AndroidJavaObject GetShareIntent(AndroidJavaClass intentClass)
    {
        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));

        AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");

        AndroidJavaClass fileProviderClass = new AndroidJavaClass("android.support.v4.content.FileProvider");

        AndroidJavaObject fileObject = new AndroidJavaObject("java.io.File", savePath);

        // The authority is the package id plus ".provider", and getUriForFile succeeds only if it
        // matches a provider declared for the app.
        AndroidJavaObject uriObject = fileProviderClass.CallStatic<AndroidJavaObject>("getUriForFile", unity.GetStatic<AndroidJavaObject>("currentActivity"), PACKAGE_ID + ".provider", fileObject);

        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
        intentObject.Call<AndroidJavaObject>("setType", "image/*");
        return intentObject;
    }

    public void LikeApp()
    {
        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject unityActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
        // If starting the first view intent throws, the catch starts a second one with the web
        // address.
        try
        {
            // intent implicit
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent", intentClass.GetStatic<string>("ACTION_VIEW"), uriClass.CallStatic<AndroidJavaObject>("parse", "fb://page/YOUR_FACEBOOK_PAGE_ID"));
            unityActivity.Call("startActivity", intentObject);
        }
        catch (System.Exception e)
        {
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent", intentClass.GetStatic<string>("ACTION_VIEW"), uriClass.CallStatic<AndroidJavaObject>("parse", "https://www.facebook.com/blockstudioexample"));
            unityActivity.Call("startActivity", intentObject);
            // the application is not installed
        }
    }

    private static bool HasPermission()
    {
        try
        {
            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject unityActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaClass contextCompatClass = new AndroidJavaClass("android.support.v4.content.ContextCompat");
            int permissionCheck = contextCompatClass.CallStatic<int>("checkSelfPermission", unityActivity, "android.permission.WRITE_EXTERNAL_STORAGE");

            // checkSelfPermission returns 0 when the permission is granted; any other value counts
            // as missing.
            if (permissionCheck != 0)
                return false;
        }
        catch (System.Exception e)
        {
            // Unlike CheckRequestPermission, a failing check here reports no permission, so
            // OnApplicationFocus does not retry.
            return false;
        }

        return true;

    }

    private static bool CheckRequestPermission()
    {
        try
        {
            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject unityActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaClass contextCompatClass = new AndroidJavaClass("android.support.v4.content.ContextCompat");
            int permissionCheck = contextCompatClass.CallStatic<int>("checkSelfPermission", unityActivity, "android.permission.WRITE_EXTERNAL_STORAGE");

            if (permissionCheck != 0)
            {
                AndroidJavaClass compactClass = new AndroidJavaClass("android.support.v4.app.ActivityCompat");
                // 1001 is passed as the request code; no result callback is handled here, and the
                // retry happens in OnApplicationFocus.
                compactClass.CallStatic("requestPermissions", unityActivity, new string[] { "android.permission.WRITE_EXTERNAL_STORAGE" }, 1001);

                return false;
            }
        }
        catch (System.Exception e)
        {
            // An exception here reports the permission as granted, so the capture still goes
            // ahead.
            return true;
        }

        return true;
    }

    void OnApplicationFocus(bool focusStatus)
    {
        // Retries only a share that was put off, and only once the permission check passes; the
        // flag is cleared first so the retry runs once.
        if (focusStatus && HasPermission() && doShare)
        {
            doShare = false;
            ScreenshotEncodeAndShare(score);
        }
    }
}
