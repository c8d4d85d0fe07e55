// The `Station` scene: the station target (Scene1), the station map and its panel and windows (StationChange), the
// station model's touch control (TouchManager_Template) and the map viewer that the windows pause (TouchControl2).
using UnityEngine;
using UnityEngine.UI;
using Vuforia;

public static class StationScene
{
	public static void Build()
	{
		// The AR camera looks straight down on the target from 10 above; "Park" in front of it holds the model when
		// tracking is lost.
		GameObject rig = Kit.Obj("CameraRig");
		rig.transform.position = new Vector3(0, 10, 0);
		rig.transform.eulerAngles = new Vector3(90, 0, 0);
		GameObject camera = Kit.Obj("ARCamera", rig.transform, typeof(Camera));
		camera.tag = "MainCamera";
		Transform park = Kit.Obj("Park", camera.transform).transform;

		GameObject target = Kit.Obj("StationTarget", Kit.Obj("ARWorld").transform,
			typeof(ImageTargetBehaviour), typeof(JTDefaultTrackableEventHandler));
		GameObject model = Kit.Obj("StationModel", target.transform, typeof(MeshRenderer));
		GameObject card = Kit.Obj("StationCard", target.transform, typeof(MeshRenderer));

		// The map: station i and its highlight marker Center i share the parent Place i.
		Transform map = Kit.Obj("Map").transform;
		map.position = new Vector3(0, 0, 40);
		Transform focus = Kit.Obj("MapFocus", map).transform;
		Transform view = Kit.Obj("MapView", map).transform;
		view.localPosition = new Vector3(0, 12, -12);
		view.localEulerAngles = new Vector3(45, 0, 0);
		GameObject road = Kit.Obj("Road", map);

		Transform canvas = Kit.UI("Canvas", null).transform;
		Transform scan = Kit.UI("Scan", canvas).transform;
		Transform focusImage = Kit.UI("Focus", scan, typeof(Image)).transform;
		GameObject info = Kit.UI("StationInfo", canvas);
		RectTransform panel = (RectTransform)Kit.UI("StationPanel", canvas).transform;
		panel.sizeDelta = new Vector2(0, 200);

		const int count = 3;
		GameObject[] stations = new GameObject[count];
		Transform[] centers = new Transform[count];
		Image[] highlights = new Image[count], labels = new Image[count];
		for (int i = 0; i < count; i++)
		{
			Transform place = Kit.Obj("Place" + i, map).transform;
			place.localPosition = new Vector3(i * 6 - 6, 0, 0);
			stations[i] = Kit.Obj("Station" + i, place, typeof(MeshRenderer));
			centers[i] = Kit.Obj("Center" + i, place).transform;
			centers[i].localPosition = new Vector3(6 - i * 6, 2, 0);
			centers[i].localScale = new Vector3(2, 2, 2);

			Transform button = Kit.UI("Button" + i, panel, typeof(Image)).transform;
			highlights[i] = Kit.UI("Highlight" + i, button, typeof(Image)).GetComponent<Image>();
			highlights[i].enabled = false;
			labels[i] = Kit.UI("Label" + i, button, typeof(Image)).GetComponent<Image>();
		}

		Transform windows = Kit.UI("Windows", canvas, typeof(CanvasGroup)).transform;
		windows.localScale = Vector3.zero;
		CanvasGroup message = windows.GetComponent<CanvasGroup>();
		message.blocksRaycasts = false;
		for (int i = 0; i < 3; i++)
			Kit.UI("Window" + i, windows).SetActive(false);
		CanvasGroup cover = Kit.Cover(canvas);

		// The map hint is shown while "ON", i.e. no target and no station selected.
		Animator hint = Kit.BoolStates(Kit.UI("MapHint", canvas, typeof(Animator)).GetComponent<Animator>(), "ON", "Shown", "Hidden");

		TouchControl2 viewer = rig.AddComponent<TouchControl2>();
		viewer.mycamera = camera.transform;
		viewer.Imagetargetpar = target.transform.parent;
		viewer.CameraToPos = view;
		viewer.target = focus;
		viewer.targetTO = focus;
		viewer.ARscene = true;

		Scene1 scene1 = Kit.Add<Scene1>("Scene1");
		scene1.Focusimage = focusImage;
		scene1.Imagecard = card.transform;
		scene1.Scence = info;

		StationChange change = Kit.Add<StationChange>("StationChange");
		change.Station = stations;
		change.Road = road;
		change.btnimage = highlights;
		change.StationUI = panel;
		change.Textimg = labels;
		change.colors = new[] { Color.white, new Color(1f, 0.8f, 0f, 1f) };
		change.Center = centers;
		change.Windowspar = windows;
		change.MessageCG = message;
		change.cover = cover;
		change.Ani = hint;
		change.touch = viewer;

		TouchManager_Template touch = Kit.Add<TouchManager_Template>("TouchManager");
		touch.Stationcode = change;
		touch.Target = model;
		touch.cam = camera.GetComponent<Camera>();
		touch.parents = new[] { target.transform, park };

		// The inspector's wiring: found shows the station and hands the model to the touch control, lost parks it.
		JTDefaultTrackableEventHandler handler = target.GetComponent<JTDefaultTrackableEventHandler>();
		handler.Found.AddListener(scene1.TrackableFound);
		handler.Found.AddListener(() => model.SetActive(true));
		handler.Found.AddListener(() => touch.Reset(true));
		handler.Lost.AddListener(scene1.TrackLost);
		handler.Lost.AddListener(touch.Lost);
	}
}
