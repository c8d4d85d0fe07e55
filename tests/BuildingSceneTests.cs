/*
 * Loads the Building scene afresh for each test and drives it through EngineHost before asserting
 * on named GameObjects and components. Each test may call scene methods, set the building target's
 * tracking status, feed touches and axes, and advance the clock. The constructor first resets the
 * static light flag, because static fields keep their values from one test to the next. The small
 * helpers read the AR panel's anchored x, reach the Main_2 and camera-rig TouchControl2
 * components, and pull a component or label text from a named child of a shop item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BE;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;
using Xunit;

// The `Building` scene, driven as a user drives it: tracking, touches, the photo, light, window and shop buttons.
public class BuildingSceneTests : SceneTest
{
	public BuildingSceneTests()
	{
		// Set before LoadScene so the scene starts from this value, since static fields are not
		// reset between test instances.
		Main_2.ScenesLight = true;	// a static: as a fresh app starts
		EngineHost.LoadScene("Building");
	}

	static Main_2 Main { get { return Get<Main_2>("Main_2"); } }
	static TouchControl2 Viewer { get { return Get<TouchControl2>("CameraRig"); } }
	/// <summary>
	/// The anchored x is how the tests see the panel's slide: 300 while the target is lost and 0
	/// once it is found.
	/// </summary>
	static float PanelX { get { return ((RectTransform)Go("ARPanel").transform).anchoredPosition.x; } }
	/// <summary>
	/// SetStatus only reaches the handlers when the status differs from the current one and the
	/// target is enabled and active, so tracking the same status twice in a row does nothing.
	/// </summary>
	static void Track(TrackableBehaviour.Status status) { Get<ImageTargetBehaviour>("BuildingTarget").SetStatus(status); }
	/// <summary>
	/// Iterating a Transform yields only its direct children, so deeper parts are not found; the
	/// first child with that name gives its component, and a missing part gives null. Label then
	/// casts it to Text, so a missing label throws a NullReferenceException.
	/// </summary>
	static Component Part(string item, string part, Type type)
	{
		foreach (Transform child in Go(item).transform)
			if (child.name == part)
				return child.GetComponent(type);
		return null;
	}
	static string Label(string item, string label) { return ((Text)Part(item, label, typeof(Text))).text; }

	/// <summary>
	/// The tolerance is a radius on the difference vector: with 1e-3, a difference of (0.0005,
	/// 0.0005, 0) has length about 0.0007 and passes.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual, float within = 1e-3f)
	{
		Assert.True((expected - actual).magnitude < within, "expected " + expected + ", got " + actual);
	}


	[Fact]
	public void Building_target_slides_the_panel_lights_switch_day_and_night_and_a_window_opens_and_closes()
	{
		Assert.Equal(300f, PanelX);
		Assert.False(Go("Land").activeSelf);

		Track(TrackableBehaviour.Status.TRACKED);
		Assert.Equal(1f, Get<CanvasGroup>("BuildingLabel0").alpha);
		Assert.False(Go("Scan").activeSelf);
		Assert.True(Go("Land").activeSelf);
		// After 0.25 s the panel has slid from 300 to 0 to three decimals, and after a loss the
		// same span brings it back to 300.
		EngineHost.Advance(0.25f);
		Assert.Equal(0f, PanelX, 3);

		Track(TrackableBehaviour.Status.NOT_FOUND);
		Assert.Equal(0f, Get<CanvasGroup>("BuildingLabel1").alpha);
		Assert.True(Go("Scan").activeSelf);
		EngineHost.Advance(0.25f);
		Assert.Equal(300f, PanelX, 3);
		// Land, once shown by the find, stays active after the target is lost.
		Assert.True(Go("Land").activeSelf);

		// Night: the buildings' lights go on, the sun sets and the button shows the night icon; then day again.
		Get<UIShopItem>("ShopHouse").Clicked();
		GameObject light = Get<BEGround>("Ground").Buildings[0].goLight;
		Assert.False(light.activeSelf);
		Main.LightControl();
		EngineHost.Frame();
		Assert.True(light.activeSelf);
		Assert.Equal("Night", Get<Animator>("Sun").CurrentState);
		Assert.Equal("Night", Get<Image>("LightButton").sprite.name);
		Main.LightControl();
		EngineHost.Frame();
		Assert.False(light.activeSelf);
		Assert.Equal("Day", Get<Animator>("Sun").CurrentState);
		Assert.Equal("Day", Get<Image>("LightButton").sprite.name);

		CanvasGroup cover = Get<CanvasGroup>("Cover");
		// Windowshow takes a direction, 1 to open and -1 to close, each checked after 0.3 s.
		// Opening blocks raycasts, puts the info scroll at the top (1) and turns the viewer's
		// ARscene off at once. Closing leaves raycasts unblocked and ARscene on once its 0.3 s
		// have run.
		Main.Windowshow(1);
		Assert.True(cover.blocksRaycasts);
		Assert.True(Go("InfoWindow").activeSelf);
		Assert.Equal(1f, Get<Scrollbar>("InfoScroll").value);
		Assert.False(Viewer.ARscene);
		EngineHost.Advance(0.3f);
		Assert.Equal(0.5f, cover.alpha, 3);
		Near(Vector3.one, Go("Windows").transform.localScale);
		Assert.True(cover.blocksRaycasts);
		Main.Windowshow(-1);
		EngineHost.Advance(0.3f);
		Assert.Equal(0f, cover.alpha, 3);
		Near(Vector3.zero, Go("Windows").transform.localScale);
		Assert.False(Go("InfoWindow").activeSelf);
		Assert.False(cover.blocksRaycasts);
		Assert.True(Viewer.ARscene);
	}

	[Fact]
	public void Viewer_glides_to_the_view_point_on_lost_then_orbits_and_zooms_and_turns_the_target_on_found()
	{
		Transform rig = Go("CameraRig").transform, camera = Go("ARCamera").transform, pivot = Go("OrbitPivot").transform;

		// Found: a sideways drag turns the target's parent.
		Track(TrackableBehaviour.Status.TRACKED);
		EngineHost.SetTouches(Finger(0, TouchPhase.Moved, 600, 500, 30, 0));
		EngineHost.Advance(0.5f);
		Assert.InRange(Go("ARWorld").transform.eulerAngles.y, 5f, 90f);
		// Lifting every finger before the loss keeps the drag from carrying into the glide and
		// orbit that follow.
		EngineHost.SetTouches();

		// Lost: the camera glides to the view point, then the rig orbits the pivot at its distance.
		Track(TrackableBehaviour.Status.NOT_FOUND);
		EngineHost.Advance(0.45f);
		Near(Go("ViewPoint").transform.position, camera.position, 0.1f);
		Assert.False(Viewer.Camove);
		EngineHost.Advance(3f);
		// The orbit distance is √200 ≈ 14.14, checked to two decimals. The rotation is compared by
		// the absolute dot product because q and -q give the same rotation.
		Assert.Equal(Mathf.Sqrt(200), Vector3.Distance(rig.position, pivot.position), 2);
		Assert.True(Mathf.Abs(Quaternion.Dot(rig.rotation, Quaternion.Euler(32, 272, 0))) > 0.9999f);

		// One finger with the pointer moving right turns the orbit.
		EngineHost.SetAxis("Mouse X", 1);
		EngineHost.SetTouches(Finger(0, TouchPhase.Moved, 600, 500, 30, 0));
		EngineHost.Advance(0.25f);
		EngineHost.SetAxis("Mouse X", 0);
		// From the 272° the orbit settled at, 0.25 s of this one-finger input moves y into the
		// range 280° to 340°.
		Assert.InRange(rig.eulerAngles.y, 280f, 340f);

		// Two fingers spreading zoom in.
		EngineHost.SetTouches(Finger(0, TouchPhase.Began, 900, 540), Finger(1, TouchPhase.Began, 1000, 540));
		EngineHost.Frame();
		for (int k = 1; k <= 3; k++)
		{
			EngineHost.SetTouches(Finger(0, TouchPhase.Moved, 900 - 5 * k, 540), Finger(1, TouchPhase.Moved, 1000 + 5 * k, 540));
			EngineHost.Frame();
		}
		Assert.InRange(Vector3.Distance(rig.position, pivot.position), 10f, 13.5f);

		// Found again: the orbit stops and the camera sits on the rig.
		EngineHost.SetTouches();
		Track(TrackableBehaviour.Status.TRACKED);
		// The rig's position at the find is kept so that, 0.5 s later, an unchanged rig shows the
		// orbit has stopped.
		Vector3 at = rig.position;
		EngineHost.Advance(0.5f);
		Near(at, rig.position);
		Near(Vector3.zero, camera.localPosition);
	}

	[Fact]
	public void Photo_shot_shows_the_preview_is_saved_under_the_typed_name_shared_and_closed()
	{
		PreviewCapture capture = Get<PreviewCapture>("PreviewCapture");
		CanvasGroup preview = Get<CanvasGroup>("Preview"), panel = Get<CanvasGroup>("ARPanel");

		capture.Shot();
		Assert.True(Go("Logo").activeSelf);
		Assert.Equal(0f, panel.alpha);
		Assert.False(panel.blocksRaycasts);
		Assert.Contains("CaptureAndSave: screen shot 1920x1080", reports);
		EngineHost.Advance(0.6f);
		Assert.Equal(1f, preview.alpha);
		Assert.True(preview.blocksRaycasts);
		Assert.Equal(0f, Get<CanvasGroup>("Flash").alpha, 3);
		Assert.Equal(1920f, Get<Image>("ShotImage").sprite.rect.width);
		Assert.False(Go("Logo").activeSelf);
		Assert.True(Go("NameWindow").activeSelf);

		// Save takes its file name from the PhotoName field, so the text is set before the call;
		// the saved path then starts with the gallery folder joined to MyTown.
		Get<InputField>("PhotoName").text = "MyTown";
		capture.Save(true);
		Assert.True(File.Exists(capture.path));
		Assert.StartsWith(Path.Combine(CaptureAndSave.GalleryFolder, "MyTown"), capture.path);
		Assert.Equal("Success : " + capture.path, Get<Text>("Debug").text);
		Assert.True(preview.interactable);

		capture.Share();
		Assert.Contains("NativeShare: share " + capture.path + " (flag: True, text: \"JT_share\")", reports);

		// The close is checked in two stages: the preview and panel swap their alpha by 0.55 s,
		// and 0.6 s later the name window is gone and the windows are scaled to zero.
		capture.CloseShotImage();
		Assert.False(preview.blocksRaycasts);
		EngineHost.Advance(0.55f);
		Assert.Equal(0f, preview.alpha, 3);
		Assert.Equal(1f, panel.alpha, 3);
		Assert.True(panel.blocksRaycasts);
		EngineHost.Advance(0.6f);
		Assert.False(Go("NameWindow").activeSelf);
		Near(Vector3.zero, Go("Windows").transform.localScale);

		// Disabled, it hears no more of the plug-in's results.
		string saved = capture.path;
		// capture.path is copied into saved beforehand, so the check shows that the later save to
		// other.jpg did not reach the disabled component.
		capture.enabled = false;
		Get<CaptureAndSave>("CaptureAndSave").CaptureAndSaveAtPath(Path.Combine(Application.persistentDataPath, "other.jpg"), ImageType.JPG);
		Assert.Equal(saved, capture.path);
	}

	[Fact]
	public void Shop_items_show_a_building_type_and_a_gem_pack_and_a_click_places_the_building_and_hides_the_shop()
	{
		Assert.Equal("A small house", Label("ShopHouse", "Name"));
		// The price uses the current culture's group separator, so the expected text is formatted
		// the same way rather than written out.
		Assert.Equal(12500.ToString("#,##0"), Label("ShopHouse", "Price"));
		Assert.Equal("Build time:", Label("ShopHouse", "BuildTimeInfo"));
		Assert.Equal("1d 1h 1m 1s", Label("ShopHouse", "BuildTime"));
		Assert.Equal("Built:", Label("ShopHouse", "BuildCountInfo"));
		Assert.Equal(new Color32(0, 150, 186, 255), ((Image)Part("ShopHouse", "Border", typeof(Image))).color);
		Assert.Equal("Gem pack", Label("ShopGems", "Name"));
		Assert.Equal(12500.ToString("#,##0"), Label("ShopGems", "Info"));
		Assert.Equal("$0.99", Label("ShopGems", "Price"));
		Assert.Equal("", Label("ShopGems", "BuildTime"));

		Get<UIShopItem>("ShopHouse").Clicked();
		BEGround ground = Get<BEGround>("Ground");
		Building house = Assert.Single(ground.Buildings);
		// The tuple compares type, level and tile in one assert: a house of type 1 at level 0 on
		// tile (0, 0).
		Assert.Equal((1, 0, 0, 0), (house.TypeID, house.Level, house.TileX, house.TileZ));
		Assert.True(house.Landable);
		Assert.Same(house, SceneTown.instance.Selected);
		Assert.False(Go("Shop").activeSelf);
	}

	[Fact]
	public void An_instant_building_is_built_on_the_next_free_tile_and_only_it_can_be_picked()
	{
		Get<UIShopItem>("ShopHouse").Clicked();
		Get<UIShopItem>("ShopTent").Clicked();
		BEGround ground = Get<BEGround>("Ground");
		// The tent, placed second, goes to tile (1, 0), the next free one after the house, and
		// starts at level 1 as it is built at once. Only its collider is on, so the house can no
		// longer be picked.
		Building tent = ground.Buildings[1];
		Assert.Equal((2, 1, 1, 0), (tent.TypeID, tent.Level, tent.TileX, tent.TileZ));
		Assert.True(tent.Collider.enabled);
		Assert.False(ground.Buildings[0].Collider.enabled);
	}

	[Fact]
	public void Light_flag_outlives_a_reload_and_a_second_found_does_not_slide_again()
	{
		// Night, then a reload: the scene shows day again and the first click changes nothing.
		Main.LightControl();
		EngineHost.LoadScene("Building");
		Main.LightControl();
		EngineHost.Frame();
		Assert.Equal("Day", Get<Image>("LightButton").sprite.name);
		Assert.Equal("Day", Get<Animator>("Sun").CurrentState);
		Assert.False(Get<BEGround>("Ground").BuildingLightControl);

		// DETECTED then TRACKED are two separate status changes, so both reach the handlers. The
		// panel is at 0 after 0.25 s in all, the full slide time, which shows the second find did
		// not restart the slide from 300.
		Track(TrackableBehaviour.Status.DETECTED);
		EngineHost.Advance(0.15f);
		Track(TrackableBehaviour.Status.TRACKED);
		EngineHost.Advance(0.1f);
		Assert.Equal(0f, PanelX, 3);
	}

	[Fact]
	public void Closed_windows_pause_the_viewer_and_a_found_during_the_glide_cancels_the_orbit()
	{
		Transform camera = Go("ARCamera").transform;
		Track(TrackableBehaviour.Status.TRACKED);
		// The window is opened while the target is tracked, so the loss that follows starts no
		// glide and the camera stays at local zero after 0.6 s.
		Main.Windowshow(1);
		Track(TrackableBehaviour.Status.NOT_FOUND);
		EngineHost.Advance(0.6f);
		Near(Vector3.zero, camera.localPosition);

		Main.Windowshow(-1);
		EngineHost.Advance(0.3f);
		// Found, lost and found again within 0.2 s: the last find cancels the glide already under
		// way, so after 0.5 s Camove is off and the camera is back at local zero.
		Track(TrackableBehaviour.Status.TRACKED);
		Track(TrackableBehaviour.Status.NOT_FOUND);
		EngineHost.Advance(0.2f);
		Track(TrackableBehaviour.Status.TRACKED);
		EngineHost.Advance(0.5f);
		Assert.False(Viewer.Camove);
		Near(Vector3.zero, camera.localPosition);
	}

	[Fact]
	public void Cancelling_the_name_restores_the_ui_and_share_waits_for_a_saved_file()
	{
		PreviewCapture capture = Get<PreviewCapture>("PreviewCapture");
		capture.Shot();
		EngineHost.Advance(0.9f);
		capture.Save(false);
		EngineHost.Advance(1.2f);
		Assert.False(Go("NameWindow").activeSelf);
		Assert.Equal(1f, Get<CanvasGroup>("ARPanel").alpha, 3);
		Assert.DoesNotContain(reports, r => r.StartsWith("CaptureAndSave: saved"));

		capture.Shot();
		// Share is called before this second shot is saved. It reports nothing for 1 s and fires
		// only after Save(true) has written the file, within 0.6 s.
		capture.Share();
		EngineHost.Advance(1f);
		Assert.DoesNotContain(reports, r => r.StartsWith("NativeShare"));
		capture.Save(true);
		EngineHost.Advance(0.6f);
		Assert.Contains(reports, r => r.StartsWith("NativeShare: share " + capture.path));
	}
}
