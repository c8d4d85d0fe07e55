// The scenes the host knows: each builder creates a scene's objects as its scene file would hold them.
using UnityEngine;

public static class Scenes
{
	// Where the Licence and Web scenes find the server stand-in (`--server`).
	public static string Server = "http://127.0.0.1:18080";

	public static void Register()
	{
		EngineHost.RegisterScene("Boot", MenuScenes.Boot);
		EngineHost.RegisterScene("Main", MenuScenes.StartMenu);
		EngineHost.RegisterScene("Loading", MenuScenes.Loading);
		EngineHost.RegisterScene("Tweens", LibraryScenes.Tweens);
		EngineHost.RegisterScene("Licence", LibraryScenes.Licence);
		EngineHost.RegisterScene("Web", LibraryScenes.Web);
		EngineHost.RegisterScene("Program", LibraryScenes.Program);
		EngineHost.RegisterScene("Card", CardScene.Build);
		EngineHost.RegisterScene("Station", StationScene.Build);
		EngineHost.RegisterScene("Building", BuildingScene.Build);
		EngineHost.RegisterScene("Tour", TourScene.Build);
	}
}
