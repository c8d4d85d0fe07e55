// The `Building` scene: the building target (Main_2) with the town ground (BEGround, SceneTown), the viewer that
// orbits the town when the target is lost (TouchControl2), photo capture (PreviewCapture, normal mode) and the shop
// (UIShop with UIShopItem entries).
using BE;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;

public static class BuildingScene
{
	public static void Build()
	{
		// The AR camera sits on the viewer's rig, looking down at the target; lost tracking glides it to "ViewPoint".
		GameObject rig = Kit.Obj("CameraRig");
		rig.transform.position = new Vector3(0, 10, -10);
		rig.transform.eulerAngles = new Vector3(45, 0, 0);
		GameObject camera = Kit.Obj("ARCamera", rig.transform, typeof(Camera));
		camera.tag = "MainCamera";
		Transform viewPoint = Kit.Obj("ViewPoint").transform;
		viewPoint.position = new Vector3(0, 6, -12);
		viewPoint.eulerAngles = new Vector3(25, 0, 0);
		Transform pivot = Kit.Obj("OrbitPivot").transform;
		Transform pivotHome = Kit.Obj("PivotHome").transform;

		// The target carries the land and the 8 x 8 town ground, centred on it.
		Transform world = Kit.Obj("ARWorld").transform;
		GameObject target = Kit.Obj("BuildingTarget", world, typeof(ImageTargetBehaviour), typeof(JTDefaultTrackableEventHandler));
		GameObject land = Kit.Obj("Land", target.transform, typeof(MeshRenderer));
		GameObject groundObj = Kit.Obj("Ground", land.transform);
		groundObj.transform.localPosition = new Vector3(-3.5f, 0, -3.5f);
		BEGround ground = groundObj.AddComponent<BEGround>();
		Kit.Add<SceneTown>("SceneTown");

		Transform canvas = Kit.UI("Canvas", null).transform;
		Transform focus = Kit.UI("Focus", Kit.UI("Scan", canvas).transform, typeof(Image)).transform;
		RectTransform arPanel = (RectTransform)Kit.UI("ARPanel", canvas, typeof(CanvasGroup)).transform;
		arPanel.anchoredPosition = new Vector2(300, 0);
		CanvasGroup[] labels = new CanvasGroup[2];
		for (int i = 0; i < labels.Length; i++)
		{
			labels[i] = Kit.UI("BuildingLabel" + i, canvas, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
			labels[i].alpha = 0;
		}
		Sprite[] icons = { new Sprite { name = "Day" }, new Sprite { name = "Night" } };
		Image lightButton = Kit.UI("LightButton", arPanel, typeof(Image)).GetComponent<Image>();
		lightButton.sprite = icons[0];

		// Window 0 names the photo; window 1 is an info window with a scroll bar.
		Transform windows = Kit.UI("Windows", canvas).transform;
		windows.localScale = Vector3.zero;
		GameObject nameWindow = Kit.UI("NameWindow", windows);
		InputField photoName = Kit.UI("PhotoName", nameWindow.transform, typeof(InputField)).GetComponent<InputField>();
		GameObject infoWindow = Kit.UI("InfoWindow", windows);
		Scrollbar scrollbar = Kit.UI("InfoScroll", infoWindow.transform, typeof(Scrollbar)).GetComponent<Scrollbar>();
		nameWindow.SetActive(false);
		infoWindow.SetActive(false);
		CanvasGroup cover = Kit.Cover(canvas);
		Animator sun = Kit.BoolStates(Kit.Obj("Sun", null, typeof(Animator)).GetComponent<Animator>(), "Light", "Day", "Night");

		TouchControl2 viewer = rig.AddComponent<TouchControl2>();
		viewer.mycamera = camera.transform;
		viewer.Imagetargetpar = world;
		viewer.CameraToPos = viewPoint;
		viewer.target = pivot;
		viewer.targetTO = pivotHome;
		viewer.scenes2 = true;
		viewer.ARscene = true;

		Main_2 main = Kit.Add<Main_2>("Main_2");
		main.Focusimage = focus;
		main.Windowspar = windows;
		main.AR_UI = arPanel;
		main.BuidingUI_CG = labels;
		main.cover = cover;
		main.Light = lightButton;
		main.LightAni = sun;
		main.iconsprite = icons;
		main.BeGround = ground;
		main.Land = land;
		main.touch = viewer;
		main.scrollbar = scrollbar;

		// Photo: group 0 is the preview, group 1 the AR panel it hides.
		CanvasGroup preview = Kit.UI("Preview", canvas, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
		preview.alpha = 0;
		preview.blocksRaycasts = false;
		CanvasGroup flash = Kit.UI("Flash", canvas, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
		flash.alpha = 0;
		flash.blocksRaycasts = false;
		Kit.Add<CaptureAndSave>("CaptureAndSave");
		PreviewCapture capture = Kit.Add<PreviewCapture>("PreviewCapture");
		capture.Shothing = new[] { preview, arPanel.GetComponent<CanvasGroup>() };
		capture.white = flash;
		capture.Name = photoName;
		capture.Shotimage = Kit.UI("ShotImage", preview.transform, typeof(Image)).GetComponent<Image>();
		capture.Logoshow = Kit.UI("Logo", canvas, typeof(Image));
		capture.Logoshow.SetActive(false);
		capture.mian = main;
		capture.debug = Kit.UI("Debug", canvas, typeof(Text)).GetComponent<Text>();

		// The shop fills its entries as it opens: two building types (one built at once) and a gem pack.
		Transform shop = Kit.UI("Shop", canvas, typeof(UIShop)).transform;
		BuildingType house = new BuildingType { ID = 1, Name = "House", Info = "A small house" };
		house.Defs.Add(new BuildingDef { BuildTime = 90061, PriceType = PayType.Gold, Price = 12500 });
		BuildingType tent = new BuildingType { ID = 2, Name = "Tent", Info = "A tent, up at once" };
		tent.Defs.Add(new BuildingDef { BuildTime = 0, PriceType = PayType.Elixir, Price = 300 });
		ShopItem("ShopHouse", shop).Init(house);
		ShopItem("ShopTent", shop).Init(tent);
		ShopItem("ShopGems", shop).Init(new InAppItem { Name = "Gem pack", Gem = 12500, Price = "$0.99" });

		// The inspector's wiring: found and lost drive both the building UI and the viewer.
		JTDefaultTrackableEventHandler handler = target.GetComponent<JTDefaultTrackableEventHandler>();
		handler.Found.AddListener(main.TrackableFound2);
		handler.Found.AddListener(() => viewer.ARFoundControl(true));
		handler.Lost.AddListener(main.TrackLost2);
		handler.Lost.AddListener(() => viewer.ARFoundControl(false));
	}

	static UIShopItem ShopItem(string name, Transform shop)
	{
		Transform t = Kit.UI(name, shop).transform;
		UIShopItem item = t.gameObject.AddComponent<UIShopItem>();
		item.Border = Kit.UI("Border", t, typeof(Image)).GetComponent<Image>();
		item.Icon = Kit.UI("Icon", t, typeof(Image)).GetComponent<Image>();
		item.PriceIcon = Kit.UI("PriceIcon", t, typeof(Image)).GetComponent<Image>();
		item.Name = Label("Name", t);
		item.Info = Label("Info", t);
		item.Price = Label("Price", t);
		item.BuildTimeInfo = Label("BuildTimeInfo", t);
		item.BuildTime = Label("BuildTime", t);
		item.BuildCountInfo = Label("BuildCountInfo", t);
		item.BuildCount = Label("BuildCount", t);
		return item;
	}

	static Text Label(string name, Transform parent)
	{
		return Kit.UI(name, parent, typeof(Text)).GetComponent<Text>();
	}
}
