// The Tour scene: the AR tour (ARcontroler with ARControll_new, UIChange, ARCamSet, PreviewCapture in Scenes3 mode),
// built as its scene file would hold it. Target i's Found selects spot i; spots sit on a ring round the scene model.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Vuforia;

public static class TourScene
{
	/// <summary>
	/// Spots sets the number of image targets, of DataAni entries and of hotspots on the ring.
	/// Cameraposs and playerobjs hold Spots + 1 entries because slot 0 belongs to the whole scene.
	/// </summary>
	const int Spots = 6;

	public static void Build()
	{
		// The controllers are created before the targets and panels because the listener lambdas
		// below capture ar and ctl.
		ARcontroler ar = Kit.Add<ARcontroler>("ARcontroler");
		ARControll_new ctl = Kit.Add<ARControll_new>("ARControll");
		UIChange ui = Kit.Add<UIChange>("UIChange");
		Kit.Add<CaptureAndSave>("CaptureAndSave");
		PreviewCapture shot = Kit.Add<PreviewCapture>("PreviewCapture");

		// AR camera rig; its child is the camera that ARControll_new glides and ARcontroler raycasts from.
		Transform rig = Kit.Obj("ARCamera", null, typeof(ARCamSet)).transform;
		// The rig gets the same numbers, (0, 2, -3) looking at the origin, that View uses for
		// Cameraposs[0] under Views.
		rig.position = new Vector3(0f, 2f, -3f);
		rig.LookAt(Vector3.zero);
		GameObject camGo = Kit.Obj("Camera", rig, typeof(Camera));
		// The "MainCamera" tag is what lets Unity's Camera.main return this camera.
		camGo.tag = "MainCamera";

		// The image targets (disabled until the intro ends) and, last, the scene model, parked 100 up until found.
		Transform content = Kit.Obj("Content").transform;
		content.localPosition = new Vector3(0f, 100f, 0f);
		for (int i = 0; i < Spots; i++)
		{
			GameObject target = Kit.Obj("Target" + i, content, typeof(ImageTargetBehaviour), typeof(JTDefaultTrackableEventHandler));
			JTDefaultTrackableEventHandler handler = target.GetComponent<JTDefaultTrackableEventHandler>();
			// id gets a fresh copy on each pass. A C# for loop shares i across iterations, so a
			// lambda capturing i would see Spots (6) for every target. The +1 matches slot k + 1
			// in Cameraposs and playerobjs, so Target0 reports 1 and selects Spot0.
			int id = i + 1;
			handler.Found.AddListener(() => ar.TrackableFound(id));
			handler.Lost.AddListener(ar.TrackLost);
			// Both the handler and the ImageTargetBehaviour start disabled, so no target can fire
			// Found at this point.
			handler.enabled = false;
			target.GetComponent<ImageTargetBehaviour>().enabled = false;
			// Only Target0 is handed to ar.ImageTarget.
			if (i == 0)
				ar.ImageTarget = target;
		}
		Transform scene = Kit.Obj("Scene", content).transform;
		scene.gameObject.SetActive(false);
		Transform hotspots = Kit.Obj("Hotspots", scene).transform;
		Transform perches = Kit.Obj("Perches", scene).transform;
		Transform views = Kit.Obj("Views", scene).transform;
		// DataAni is indexed by spot k from 0, while Cameraposs and playerobjs are indexed k + 1.
		ar.DataAni = new ARcontroler.SceneAni[Spots];
		ctl.Cameraposs = new Transform[Spots + 1];
		ctl.playerobjs = new Transform[Spots + 1];
		ctl.Cameraposs[0] = View("View", views, new Vector3(0f, 2f, -3f), Vector3.zero);
		ctl.playerobjs[0] = scene;
		for (int k = 0; k < Spots; k++)
		{
			// The angle steps evenly round the circle. For k = 1, a = π/3, which gives at ≈ (0.4,
			// 0, 0.693) on a ring of radius 0.8.
			float a = k * Mathf.PI * 2f / Spots;
			Vector3 at = new Vector3(0.8f * Mathf.Cos(a), 0f, 0.8f * Mathf.Sin(a));
			Transform spot = Kit.Obj("Spot" + k, hotspots).transform;
			spot.localPosition = at;
			GameObject hotspot = Kit.Obj("Hotspot" + k, spot, typeof(BoxCollider));
			// Only colliders tagged "Ray" are meant to be hit by the hotspot raycast. Each one is
			// scaled to 0.2 of a unit.
			hotspot.tag = "Ray";
			hotspot.transform.localScale = Vector3.one * 0.2f;
			Kit.Obj("Pulse", Kit.Obj("Ring", hotspot.transform).transform);
			// Each spot carries two Animators, Scenery k and Figure k, gathered into one SceneAni.
			ar.DataAni[k] = new ARcontroler.SceneAni { ani = new[] { Kit.Add<Animator>("Scenery" + k, spot), Kit.Add<Animator>("Figure" + k, spot) } };
			Transform perch = Kit.Obj("Perch" + k, perches).transform;
			perch.localPosition = at + new Vector3(0f, 0.25f, 0f);
			// The perch yaw is 180 − 60k, so k = 0 faces 180° and k = 3 faces 0°. The 60 keeps in
			// step with a only while Spots is 6.
			perch.localEulerAngles = new Vector3(0f, 180f - k * 60f, 0f);
			// Each view sits 0.8 up and 1.2 back from its spot and looks at it. For k = 0, at =
			// (0.8, 0, 0), so the view is at (0.8, 0.8, −1.2).
			ctl.Cameraposs[k + 1] = View("View" + k, views, at + new Vector3(0f, 0.8f, -1.2f), at);
			ctl.playerobjs[k + 1] = spot;
		}
		Transform birdpar = Kit.Obj("BirdPivot", scene).transform;
		birdpar.localPosition = new Vector3(0f, 0.3f, 0f);
		Transform bird = Kit.Obj("Bird", birdpar).transform;
		bird.localPosition = new Vector3(0.5f, 0f, 0f);
		BirdGraph(Kit.Add<Animator>("BirdModel", bird));
		// OrbitEntry sits at the same offset from the pivot as Bird, 0.5 along the pivot's x axis.
		Transform orbitEntry = Kit.Obj("OrbitEntry", birdpar).transform;
		orbitEntry.localPosition = new Vector3(0.5f, 0f, 0f);

		// The intro bird flies in through the waypoints, talks, then leaves for the exit point.
		Transform intro = Kit.Obj("Intro").transform;
		Transform waypoints = Kit.Obj("Waypoints", intro).transform;
		// Waypoint positions are set in world space, unlike the local positions used elsewhere.
		Vector3[] way = { new Vector3(-4f, 3f, 0f), new Vector3(-1.5f, 2f, -1f), new Vector3(0f, 1.5f, -1.5f) };
		for (int i = 0; i < way.Length; i++)
			Kit.Obj("Waypoint" + i, waypoints).transform.position = way[i];
		Transform startBird = Kit.Obj("GuideBird", intro).transform;
		IntroBirdGraph(Kit.Add<Animator>("GuideBirdModel", startBird));
		Transform exit = Kit.Obj("Exit", intro).transform;
		exit.localPosition = new Vector3(4f, 3f, 0f);

		// UI: the menu (panel 0), the AR panel (panel 1), the photo preview, the flash and the cover.
		Transform canvas = Kit.UI("Canvas", null).transform;
		CanvasGroup menu = Kit.UI("Menu", canvas, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
		CanvasGroup arPanel = Kit.UI("ARPanel", canvas, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
		string[] buttons = { "ShotButton", "BackButton", "CamButton" };
		// Slots 0–2 hold the live Shot, Back and Cam buttons. Slots 3–5 hold their "Off" versions
		// at x −1100, 240 further left, on the same rows. For i = 1 both sit at y 100.
		ar.ShowBtns = new Transform[6];
		for (int i = 0; i < 3; i++)
		{
			// Only ShotButton and BackButton get a CanvasGroup (i < 2); CamButton gets none.
			ar.ShowBtns[i] = Kit.UI(buttons[i], arPanel.transform, i < 2 ? new[] { typeof(CanvasGroup) } : new System.Type[0]).transform;
			ar.ShowBtns[i].localPosition = new Vector3(-860f, 300f - 200f * i, 0f);
			ar.ShowBtns[i + 3] = Kit.UI(buttons[i] + "Off", arPanel.transform).transform;
			ar.ShowBtns[i + 3].localPosition = new Vector3(-1100f, 300f - 200f * i, 0f);
		}
		GameObject prompt = Kit.UI("ScanPrompt", arPanel.transform, typeof(CanvasGroup));
		prompt.SetActive(false);
		GameObject focus = Kit.UI("FocusMarker", arPanel.transform);
		focus.SetActive(false);
		RectTransform narration = (RectTransform)Kit.UI("NarrationPanel", arPanel.transform).transform;
		narration.anchoredPosition = new Vector2(0f, -250f);
		Text opentext = Kit.UI("Narration", narration, typeof(Text)).GetComponent<Text>();
		Transform window = Kit.UI("InfoWindow", arPanel.transform, typeof(CanvasGroup)).transform;
		// The info window starts at zero scale.
		window.localScale = Vector3.zero;
		ctl.slide = Kit.UI("ScaleSlider", arPanel.transform, typeof(Slider)).GetComponent<Slider>();
		CanvasGroup preview = Kit.UI("PhotoPreview", canvas, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
		preview.alpha = 0f;
		// Besides being invisible, the preview must not block raycasts, or it would swallow clicks
		// meant for the AR panel beneath it.
		preview.blocksRaycasts = false;
		shot.Shotimage = Kit.UI("Photo", preview.transform, typeof(Image)).GetComponent<Image>();
		shot.white = Kit.UI("Flash", canvas, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
		shot.white.alpha = 0f;
		shot.Logoshow = Kit.UI("Watermark", canvas);
		shot.Logoshow.SetActive(false);
		shot.debug = Kit.UI("PhotoDebug", canvas, typeof(Text)).GetComponent<Text>();
		shot.Shothing = new[] { preview, arPanel };
		shot.Scenes3 = true;
		ui.cover = Kit.UI("Cover", canvas, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
		// The index order matters: 0 is the menu and 1 the AR panel, and the listeners below are
		// attached to index 1.
		ui.UIList = new[] { Panel(menu), Panel(arPanel) };
		// The AR panel's events start the intro on entry and end it on leaving.
		ui.UIList[1].StartEvent.AddListener(() => ar.openAni(true));
		ui.UIList[1].EndEvent.AddListener(() => ar.openAni(false));

		ar.ARcamera = camGo.GetComponent<Camera>();
		ar.windowsshow = window;
		ar.Focusimage = focus.transform;
		ar.Obj = scene;
		ar.TextSign = prompt.GetComponent<CanvasGroup>();
		ar.audiosound = Kit.Add<AudioSource>("NarrationAudio");
		ar.BGMset = Kit.Add<AudioSource>("Music");
		ar.BGMset.volume = 0.3f;
		ar.colliderpar = hotspots;
		ar.Opentext = opentext;
		ar.Openrecord = new AudioClip { name = "Narration" };
		ar.Birdrotatepos = orbitEntry;
		ar.POSparent = perches;
		ar.artestcode = ctl;
		ar.openword = new[] { "Hello! I am your guide.", "Point the camera at a picture." };
		ar.opentime = new[] { 1f, 1f };
		ar.Bird = bird;
		ar.birdpar = birdpar;
		ar.StartBird = startBird;
		// The order is waypoints first, then the exit.
		ar.Startposparent = new[] { waypoints, exit };

		ctl.ARCam = rig;
		ctl.mycamera = camGo.transform;
		ctl.Imagetargetpar = scene;
		// The starting distance of 2 lies within MinDistance 0.5 and MaxDistance 4.
		ctl.distance = 2f;
		ctl.MinDistance = 0.5f;
		ctl.MaxDistance = 4f;
		ctl.rotateSpeed = 5f;
		ctl.scallSpeed = 1f;
		ctl.scalemin = 0f;
		ctl.scalemax = 1f;
		ctl.ARFound = true;
	}

	/// <summary>
	/// position is local to parent, but Transform.LookAt takes a world point, so lookAt is
	/// converted with parent.TransformPoint first.
	/// </summary>
	static Transform View(string name, Transform parent, Vector3 position, Vector3 lookAt)
	{
		Transform t = Kit.Obj(name, parent).transform;
		t.localPosition = position;
		t.LookAt(parent.TransformPoint(lookAt));
		return t;
	}

	static UIChange.UIElement Panel(CanvasGroup scene)
	{
		// Both events are created here so that the AddListener calls in Build do not run on null.
		return new UIChange.UIElement { Scene = scene, StartEvent = new UnityEvent(), EndEvent = new UnityEvent() };
	}

	// The guide bird's controller: Fly_start flies from any state (itself too), Fly_End lands for 1 s, then Idle.
	static void BirdGraph(Animator a)
	{
		a.AddState("Idle");
		a.AddState("Fly_Loop");
		a.AddState("Fly_End", 1f, "Idle");
		a.AddTransition(null, "Fly_Loop", "Fly_start");
		a.AddTransition("Fly_Loop", "Fly_End", "Fly_End");
	}

	// The intro bird's controller: from any state, Fly_start flies, startOpen lands and talks, IdleAnim01 idles.
	static void IntroBirdGraph(Animator a)
	{
		a.AddState("Idle");
		a.AddState("Fly_Loop");
		a.AddState("startOpen");
		a.AddTransition(null, "Fly_Loop", "Fly_start");
		a.AddTransition(null, "startOpen", "startOpen");
		a.AddTransition(null, "Idle", "IdleAnim01");
	}
}
