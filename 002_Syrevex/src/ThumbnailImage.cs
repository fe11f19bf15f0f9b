using UnityEngine;
using System.IO;

public class ThumbnailImage : MonoBehaviour 
{
    public static string ScreenShotName() 
    {
        return string.Format("{0}/geo_temp_working_thumbnail.png", Application.persistentDataPath);
    }

    private bool takeHiResShot = false;

    private string mfilePathName;

    private int resWidth = 256; 
    private int resHeight = 256;
 
    
    public void CreateThumbnailImage(string filePathName, int width, int height)
    {
        takeHiResShot = true;
        mfilePathName = filePathName;
        resWidth = width; 
        resHeight = height;
    }
    void LateUpdate() {
           if (takeHiResShot) {
            RenderTexture rt = new RenderTexture(resWidth, resHeight, 24);
            GetComponent<Camera>().targetTexture = rt;
            Texture2D screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
            GetComponent<Camera>().Render();
            RenderTexture.active = rt;
            screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
            GetComponent<Camera>().targetTexture = null;
            RenderTexture.active = null;
            Destroy(rt);
            byte[] bytes = screenShot.EncodeToPNG();
            Destroy(screenShot);
            takeHiResShot = false;
            try {
                #if !UNITY_ANDROID
                if (bytes != null) 
                {
                    File.WriteAllBytes(mfilePathName, bytes);
                }
                #endif
            } catch (System.Exception ex) {
                Debug.Log("CreateThumbnailImage Exception caught in process: " + ex.ToString());
            }
        }
       }
    
}
