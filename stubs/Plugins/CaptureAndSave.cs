// Stand-in for the CaptureAndSave device plug-in (not the real one): screen shots are blank screen-sized textures and the
// device gallery is the folder <EngineHost.DataFolder>/Gallery; each result is reported and handed to the listeners.
using System;
using System.IO;
using UnityEngine;

public enum ImageType { JPG, PNG }

public static class CaptureAndSaveEventListener
{
	public delegate void OnSuccess(string msg);
	public delegate void OnError(string msg);
	public delegate void OnScreenShot(Texture2D tex);

	public static event OnSuccess onSuccess;
	public static event OnError onError;
	// A plain field: callers combine and remove delegates on it themselves.
	public static OnScreenShot onScreenShotInvoker;

	internal static void Success(string msg) { if (onSuccess != null) onSuccess(msg); }
	internal static void Error(string msg) { if (onError != null) onError(msg); }
}

public class CaptureAndSave : MonoBehaviour
{
	public string FILENAME_PREFIX = "";

	public static string GalleryFolder { get { return Path.Combine(EngineHost.DataFolder, "Gallery"); } }

	static Texture2D Blank() { return new Texture2D(EngineHost.ScreenWidth, EngineHost.ScreenHeight); }

	static byte[] Encode(Texture2D tex, ImageType type) { return type == ImageType.PNG ? tex.EncodeToPNG() : tex.EncodeToJPG(); }

	static void Write(string path, Texture2D tex, ImageType type)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, Encode(tex, type));
		EngineHost.Report("CaptureAndSave: saved " + path);
		CaptureAndSaveEventListener.Success(path);
	}

	// Hands a blank screen-sized texture to onScreenShotInvoker.
	public void GetFullScreenShot(ImageType imageType)
	{
		EngineHost.Report("CaptureAndSave: screen shot " + EngineHost.ScreenWidth + "x" + EngineHost.ScreenHeight);
		if (CaptureAndSaveEventListener.onScreenShotInvoker != null)
			CaptureAndSaveEventListener.onScreenShotInvoker(Blank());
	}

	// Writes a blank screen-sized image to fullPath; onSuccess gets the path.
	public void CaptureAndSaveAtPath(string fullPath, ImageType imageType)
	{
		Write(fullPath, Blank(), imageType);
	}

	// Writes the texture to the gallery as FILENAME_PREFIX + yyyyMMddHHmmss; onSuccess gets the file's path.
	public void SaveTextureToGallery(Texture2D tex, ImageType imageType)
	{
		if (tex == null)
		{
			CaptureAndSaveEventListener.Error("no texture to save");
			return;
		}
		string file = FILENAME_PREFIX + DateTime.Now.ToString("yyyyMMddHHmmss") + (imageType == ImageType.PNG ? ".png" : ".jpg");
		Write(Path.Combine(GalleryFolder, file), tex, imageType);
	}
}
