using UnityEngine;
using System; 

public class ScreenShot : MonoBehaviour 
{
	private bool takeiPadResShot = false;
	private bool takeiPodResShot = false;
	
	public int iPadResWidth = 1024;
	public int iPadResHeight = 768 ;
	
	public int iPodResWidth= 960;
	public int iPodResHeight= 640 ;
	
	/// <summary>
	/// The name holds the width, height and current time to the second, so two shots of the same
	/// size within one second get the same name and the later write replaces the earlier file.
	/// </summary>
	public static string ScreenShotName(int width, int height) 
	{		
		return string.Format("C:/Projects/'dillos/Promotions/ScreenShots/Boards/screen_{0}x{1}_{2}.png", 
		                     width, height, 
		                     System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")); 
	}
	
	void LateUpdate() 
	{
		// Requests are OR-ed in so a press is kept until handled; when both keys are down in one
		// frame, the iPad shot is taken first and the iPod shot on the next frame.
		takeiPadResShot |= UnityEngine.Input.GetKeyDown("p");
		takeiPodResShot |= UnityEngine.Input.GetKeyDown("i");
		
		int resWidth = 0;
		int resHeight = 0; 
		 
		if (takeiPadResShot) 
		{
			resWidth = iPadResWidth;
			resHeight = iPadResHeight;
			takeiPadResShot = false;
		}
		else if (takeiPodResShot)
		{
			resWidth = iPodResWidth;
			resHeight = iPodResHeight;
			takeiPodResShot = false;
		}
		
		// The width stays 0 when no request is pending, so zero means no shot this frame.
		if (resWidth != 0)
		{
			RenderTexture rt = new RenderTexture(resWidth, resHeight, 24);
			
			camera.targetTexture = rt;
			Texture2D screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
			camera.Render();
			// ReadPixels copies from the active render texture, so rt must be active before the
			// read; both are reset to null afterwards so the camera draws to the screen again.
			RenderTexture.active = rt;
			screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
			camera.targetTexture = null;
			RenderTexture.active = null; 
			
			Destroy(rt);

			byte[] bytes = screenShot.EncodeToPNG(); 
			Destroy(screenShot);
			
			string filename = ScreenShotName(resWidth, resHeight); 
			
			System.IO.File.WriteAllBytes(filename, bytes);
			
			Debug.Log(string.Format("Took screenshot to: {0}", filename));
		}
	
		takeiPadResShot = false;
	}
}
