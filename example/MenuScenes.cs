// The boot screen (Boot), the start menu (Main) and the loading screen (Loading), as their scene files would hold them.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public static class MenuScenes
{
	public static void Boot()
	{
		// The build ships StreamingAssets (the image-target data set, blank placeholders here) beside the player.
		string from = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		if (Directory.Exists(from))
		{
			foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
			{
				string to = Path.Combine(Application.streamingAssetsPath, Path.GetRelativePath(from, file));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(file, to, true);
			}
		}
		Transform canvas = Kit.UI("Canvas", null).transform;
		ARFix fix = Kit.Add<ARFix>("Boot");
		fix.Bar = Kit.UI("Bar", canvas, typeof(Image)).GetComponent<Image>();
		fix.Bar.fillAmount = 0f;
		fix.loadText = Kit.UI("LoadText", canvas, typeof(Text)).GetComponent<Text>();
		fix.debug = Kit.UI("Debug", canvas, typeof(Text)).GetComponent<Text>();
	}

	// Scene "Main": the menu (its animator shows the page chosen by the int "show"), the about window (closed),
	// the version label, the scene buttons and the button sounds.
	public static void StartMenu()
	{
		Transform canvas = Kit.UI("Canvas", null).transform;
		MainUIchange ui = Kit.Add<MainUIchange>("MainUI");
		ui.UIthg = Kit.UI("Menu", canvas, typeof(CanvasGroup), typeof(Animator)).transform;
		ui.Ani = ui.UIthg.GetComponent<Animator>();
		for (int i = 0; i < 3; i++)
		{
			int page = i;
			ui.Ani.AddState("Show" + page);
			ui.Ani.AddTransition(null, "Show" + page, a => a.GetInteger("show") == page);
		}
		GameObject about = Kit.UI("About", canvas, typeof(CanvasGroup));
		about.transform.localScale = Vector3.zero;
		about.GetComponent<CanvasGroup>().alpha = 0f;
		about.GetComponent<CanvasGroup>().blocksRaycasts = false;
		ui.AboutWindows = about.transform;
		ui.Buildversion = Kit.UI("Version", canvas, typeof(Text)).GetComponent<Text>();

		Kit.Add<ScenceChange>("SceneChange");

		Soundplay sound = Kit.Add<Soundplay>("Sound");
		sound.audio = sound.gameObject.AddComponent<AudioSource>();
		sound.sound = new[] { new AudioClip { name = "Click" }, new AudioClip { name = "Open" } };
	}

	public static void Loading()
	{
		Transform canvas = Kit.UI("Canvas", null).transform;
		global::Loading loading = Kit.Add<global::Loading>("Loading");
		loading.Bar = Kit.UI("Bar", canvas, typeof(Image)).GetComponent<Image>();
		loading.loadText = Kit.UI("LoadText", canvas, typeof(Text)).GetComponent<Text>();
	}
}
