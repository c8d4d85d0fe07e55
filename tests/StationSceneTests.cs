/*
 * Drives the Station scene as a user would, by changing the image target's tracking status,
 * feeding touches, the mouse and the pointer-over-UI flag through the host, and calling
 * StationChange's methods directly. Each test checks what results after stepping engine time:
 * which objects are active, transforms, colours, canvas group states, the MapHint animator state
 * and the report lines. The base constructor resets the host before this class's constructor
 * clears the static ARfound flag and loads the scene, so every test starts from a freshly loaded
 * scene. The helpers look objects up by name on every access, so they always see the current
 * scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;
using Xunit;

// The `Station` scene, driven as a user drives it: tracking, touches and the panel's buttons.
public class StationSceneTests : SceneTest
{
	public StationSceneTests()
	{
		StationChange.ARfound = false;	// a static: as a fresh app starts
		EngineHost.LoadScene("Station");
	}

	/// <summary>
	/// Looked up on every access, not cached, so a value never outlives the scene it came from.
	/// </summary>
	static StationChange Change { get { return Go("StationChange").GetComponent<StationChange>(); } }
	static TouchManager_Template Manager { get { return Go("TouchManager").GetComponent<TouchManager_Template>(); } }
	static Transform Model { get { return Go("StationModel").transform; } }
	/// <summary>
	/// The MapHint animator's current state name; these tests expect only Shown or Hidden.
	/// </summary>
	static string Hint { get { return Go("MapHint").GetComponent<Animator>().CurrentState; } }
	/// <summary>
	/// Sets the status directly on the target; the tests check found and lost effects straight
	/// after, without stepping a frame.
	/// </summary>
	static void Track(TrackableBehaviour.Status status) { Go("StationTarget").GetComponent<ImageTargetBehaviour>().SetStatus(status); }

	static void Near(Vector3 expected, Vector3 actual) { Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + ", got " + actual); }


	[Fact]
	public void Station_target_found_shows_the_scene_and_drops_the_card_lost_shows_the_scan_marker()
	{
		Assert.True(Go("Scan").activeSelf);
		Assert.False(Go("StationInfo").activeSelf);

		Track(TrackableBehaviour.Status.TRACKED);
		Assert.False(Go("Scan").activeSelf);
		Assert.True(Go("StationInfo").activeSelf);
		// The card starts at y = 10 when found, is partway down at 0.25 s and rests at 0 by 0.55
		// s.
		Assert.Equal(10f, Go("StationCard").transform.position.y, 3);
		EngineHost.Advance(0.25f);
		Assert.InRange(Go("StationCard").transform.position.y, 5f, 9.5f);
		EngineHost.Advance(0.3f);
		Assert.Equal(0f, Go("StationCard").transform.position.y, 3);
		Assert.Contains("Trackable StationTarget found", reports);

		Track(TrackableBehaviour.Status.NOT_FOUND);
		Assert.False(Go("StationInfo").activeSelf);
		Assert.True(Go("Scan").activeSelf);
	}

	[Fact]
	public void Station_selection_highlights_one_station_the_panel_slides_windows_open_and_the_map_opens()
	{
		StationChange change = Change;
		Assert.Equal("Shown", Hint);

		// Selecting station 1 hides the road and the other stations, lifts station 1 to y = 2 at
		// double scale, colours its label from colors[1], lights its highlight and hides the hint.
		change.Change(1);
		EngineHost.Advance(0.5f);
		Assert.False(Go("Road").activeSelf);
		Assert.False(Go("Station0").activeSelf);
		Assert.True(Go("Station1").activeSelf);
		Near(new Vector3(0, 2, 0), Go("Station1").transform.localPosition);
		Near(new Vector3(2, 2, 2), Go("Station1").transform.localScale);
		Assert.Equal(change.colors[1], Go("Label1").GetComponent<Image>().color);
		Assert.True(Go("Highlight1").GetComponent<Image>().enabled);
		Assert.Equal("Hidden", Hint);

		// Another station: the previous one is put back; the same one again: every station returns.
		change.Change(2);
		EngineHost.Advance(0.5f);
		Near(Vector3.zero, Go("Station1").transform.localPosition);
		Assert.Equal(Color.white, Go("Label1").GetComponent<Image>().color);
		Assert.False(Go("Highlight1").GetComponent<Image>().enabled);
		Assert.True(Go("Highlight2").GetComponent<Image>().enabled);
		change.Change(2);
		EngineHost.Advance(0.5f);
		Assert.True(Go("Road").activeSelf);
		Assert.All(new[] { "Station0", "Station1", "Station2" }, s => Assert.True(Go(s).activeSelf));
		Near(Vector3.one, Go("Station2").transform.localScale);
		Assert.False(Go("Highlight2").GetComponent<Image>().enabled);
		Assert.Equal("Shown", Hint);

		// AniCheck: the hint hides while a target is found.
		StationChange.ARfound = true;
		// With ARfound set, AniCheck hides the hint; one frame lets the animator reach the new
		// state.
		change.AniCheck();
		EngineHost.Frame();
		Assert.Equal("Hidden", Hint);

		change.UIshow(false);
		EngineHost.Advance(0.25f);
		// UIshow(false) slides the panel down to -200 within 0.25 s, and UIshow(true) brings it
		// back to 0.
		Assert.Equal(-200f, ((RectTransform)Go("StationPanel").transform).anchoredPosition.y, 3);
		change.UIshow(true);
		EngineHost.Advance(0.25f);
		Assert.Equal(0f, ((RectTransform)Go("StationPanel").transform).anchoredPosition.y, 3);

		CanvasGroup cover = Go("Cover").GetComponent<CanvasGroup>(), message = Go("Windows").GetComponent<CanvasGroup>();
		// Opening a window blocks at once with the cover and turns ARscene off; once the 0.3 s
		// fade ends the windows group blocks instead and the cover stops.
		change.Windowshow(2);
		Assert.True(cover.blocksRaycasts);
		Assert.True(Go("Window2").activeSelf);
		Assert.False(change.touch.ARscene);
		EngineHost.Advance(0.3f);
		Assert.Equal(0.7f, cover.alpha, 3);
		Near(Vector3.one, Go("Windows").transform.localScale);
		Assert.True(message.blocksRaycasts);
		Assert.False(cover.blocksRaycasts);
		// Closing stops the windows group blocking at once, then after the fade deactivates the
		// window and turns ARscene back on.
		change.Windowshow(-1);
		Assert.False(message.blocksRaycasts);
		EngineHost.Advance(0.3f);
		Assert.Equal(0f, cover.alpha, 3);
		Near(Vector3.zero, Go("Windows").transform.localScale);
		Assert.False(Go("Window2").activeSelf);
		Assert.False(cover.blocksRaycasts);
		Assert.True(change.touch.ARscene);

		change.Open_URL();
		Assert.Contains("OpenURL http://files.example/download/app/Map.jpg", reports);
	}

	[Fact]
	public void Station_model_waits_for_the_fingers_to_lift_turns_on_a_drag_moves_and_scales_with_two_and_parks_on_lost()
	{
		// Found while a finger still rests on the screen: the model is shown but ignores touches until it lifts.
		EngineHost.SetTouches(Finger(0, TouchPhase.Stationary, 500, 500));
		Track(TrackableBehaviour.Status.TRACKED);
		Assert.True(Model.gameObject.activeSelf);
		Assert.Same(Go("StationTarget").transform, Model.parent);
		Assert.Contains("reset", reports);
		EngineHost.SetTouches(Finger(0, TouchPhase.Moved, 560, 500, 60, 0));
		EngineHost.Advance(0.3f);
		// Unity's Quaternion == allows a tiny tolerance, so this checks that no drag turned the
		// model.
		Assert.True(Model.localRotation == Quaternion.identity);
		Assert.False(Manager.op);
		EngineHost.SetTouches();
		EngineHost.Advance(0.05f);
		// Control comes on only after every finger that was down at found time has lifted.
		Assert.True(Manager.op);

		// One finger drags sideways: the model turns about y (and tilts to the 10 degree floor).
		EngineHost.SetTouches(Finger(0, TouchPhase.Moved, 560, 500, 60, 0));
		EngineHost.Advance(0.5f);
		Assert.InRange(Model.localEulerAngles.y, 10f, 90f);
		Assert.Equal(10f, Model.localEulerAngles.x, 2);

		// Two fingers: the model follows the pointer and spreading them scales it up.
		EngineHost.SetMouse(new Vector3(960, 540, 0), false);
		EngineHost.SetTouches(Finger(0, TouchPhase.Began, 900, 540), Finger(1, TouchPhase.Began, 1020, 540));
		EngineHost.Advance(0.05f);
		// The fingers start 120 px apart and spread to 320 px over ten steps, which scales the
		// model up.
		for (int k = 1; k <= 10; k++)
		{
			EngineHost.SetMouse(new Vector3(960 + 10 * k, 540, 0), false);
			EngineHost.SetTouches(Finger(0, TouchPhase.Moved, 900 - 10 * k, 540), Finger(1, TouchPhase.Moved, 1020 + 10 * k, 540));
			EngineHost.Advance(0.02f);
		}
		Assert.InRange(Model.position.x, 0.9f, 1.2f);
		Assert.InRange(Model.localScale.x, 1.05f, 1.5f);

		// Lost: the model moves to the spare parent in front of the camera and stays visible; the map hint returns.
		EngineHost.SetTouches();
		Track(TrackableBehaviour.Status.NOT_FOUND);
		// Lost moves the model under Park at local (0, 0, 10) and keeps its renderer on, while the
		// card's renderer is switched off.
		Assert.Same(Go("Park").transform, Model.parent);
		Assert.Equal(0f, Model.localPosition.x, 3);
		Assert.Equal(0f, Model.localPosition.y, 3);
		Assert.Equal(10f, Model.localPosition.z, 2);
		Assert.True(Model.GetComponent<MeshRenderer>().enabled);
		Assert.False(Go("StationCard").GetComponent<MeshRenderer>().enabled);
		EngineHost.Frame();
		Assert.Equal("Shown", Hint);
	}

	[Fact]
	public void Scan_marker_pulses_and_asks_for_autofocus_only_while_searching_and_a_repeat_found_changes_nothing()
	{
		CameraDevice.Instance.Init(CameraDevice.CameraDirection.CAMERA_DEFAULT);	// the device is static: running, as at start
		CameraDevice.Instance.Start();
		EngineHost.SetTouches(Finger(0, TouchPhase.Stationary, 500, 500));
		EngineHost.Advance(0.1f);
		// While nothing is tracked the Focus marker pulses away from unit scale and continuous
		// autofocus is requested.
		Assert.NotEqual(Vector3.one, Go("Focus").transform.localScale);
		Assert.Contains("Vuforia CameraDevice.SetFocusMode(FOCUS_MODE_CONTINUOUSAUTO) -> True", reports);

		Track(TrackableBehaviour.Status.DETECTED);
		EngineHost.Advance(0.5f);
		reports.Clear();
		Vector3 pulse = Go("Focus").transform.localScale;
		// A second found status after DETECTED must not restart anything: the pulse stays frozen,
		// no focus request follows and the card stays at 0.
		Track(TrackableBehaviour.Status.TRACKED);
		EngineHost.Advance(0.1f);
		Assert.Equal(pulse, Go("Focus").transform.localScale);
		Assert.DoesNotContain(reports, r => r.Contains("SetFocusMode"));
		Assert.Equal(0f, Go("StationCard").transform.position.y, 3);
	}

	[Fact]
	public void Touch_control_ignores_lost_while_off_and_touches_over_ui_and_clamps_the_pinch()
	{
		// Lost while the control waits for the finger to lift leaves the model in place.
		EngineHost.SetTouches(Finger(0, TouchPhase.Stationary, 500, 500));
		Track(TrackableBehaviour.Status.TRACKED);
		Track(TrackableBehaviour.Status.NOT_FOUND);
		// Lost while the control still waits for the finger to lift leaves the model under the
		// target.
		Assert.Same(Go("StationTarget").transform, Model.parent);
		// Closed while it waits: the finger's lift no longer turns it on.
		Manager.Reset(false);
		EngineHost.SetTouches();
		EngineHost.Advance(0.05f);
		Assert.False(Manager.op);

		// A fresh found with no fingers down turns the control on within 0.05 s.
		Track(TrackableBehaviour.Status.TRACKED);
		EngineHost.Advance(0.05f);
		Assert.True(Manager.op);
		// Touches while the pointer is over UI are ignored, so the drag leaves the rotation
		// untouched.
		EngineHost.PointerOverUI = true;
		EngineHost.SetTouches(Finger(0, TouchPhase.Moved, 560, 500, 60, 0));
		EngineHost.Advance(0.3f);
		Assert.True(Model.localRotation == Quaternion.identity);
		EngineHost.PointerOverUI = false;

		// A wide pinch: the scale eases toward at most 1.5.
		EngineHost.SetTouches(Finger(0, TouchPhase.Began, 900, 540), Finger(1, TouchPhase.Began, 1020, 540));
		EngineHost.Advance(0.05f);
		for (int k = 1; k <= 60; k++)
		{
			// Sixty steps spread the fingers from 120 px to 1920 px apart; the scale eases upward
			// but is held at 1.5.
			EngineHost.SetTouches(Finger(0, TouchPhase.Moved, 900 - 15 * k, 540), Finger(1, TouchPhase.Moved, 1020 + 15 * k, 540));
			EngineHost.Advance(0.02f);
		}
		Assert.InRange(Model.localScale.x, 1.4f, 1.5f);
	}

	[Fact]
	public void Spreading_pinches_never_shrink_the_model_on_whatever_frame_the_fingers_land_or_lift()
	{
		Track(TrackableBehaviour.Status.TRACKED);
		EngineHost.Advance(0.05f);
		EngineHost.SetMouse(new Vector3(960, 540, 0), false);
		float last = Model.localScale.x;
		// Five frames a pinch: over six pinches its first and last frames meet every frame of the fixed-step cycle.
		for (int i = 0; i < 6; i++)
		{
			for (int k = 0; k < 5; k++)
			{
				TouchPhase phase = k == 0 ? TouchPhase.Began : k == 4 ? TouchPhase.Ended : TouchPhase.Moved;
				// The spread grows 0, 10, 20, 30 px and holds 30 on the Ended frame, so the last
				// frame never narrows the pinch.
				int s = Math.Min(k, 3) * 10;
				EngineHost.SetTouches(Finger(0, phase, 900 - s, 540), Finger(1, phase, 1020 + s, 540));
				EngineHost.Frame();
			}
			// Checked after each five-frame pinch: a spreading pinch may leave the scale unchanged
			// but must never lower it.
			Assert.True(Model.localScale.x >= last, "pinch " + i + " shrank the model");
			last = Model.localScale.x;
		}
	}

	[Fact]
	public void Closing_leaves_window_0_active_and_an_open_during_a_close_cancels_the_close()
	{
		StationChange change = Change;
		change.Windowshow(0);
		EngineHost.Advance(0.3f);
		change.Windowshow(-1);
		EngineHost.Advance(0.3f);
		// After a close, window 0 stays active, unlike window 2 in the earlier test.
		Assert.True(Go("Window0").activeSelf);

		change.Windowshow(1);
		EngineHost.Advance(0.3f);
		change.Windowshow(-1);
		EngineHost.Advance(0.1f);
		// Reopening 0.1 s into the 0.3 s close cancels it: the window stays active, the windows
		// return to unit scale and ARscene stays off.
		change.Windowshow(1);
		EngineHost.Advance(0.4f);
		Assert.True(Go("Window1").activeSelf);
		Near(Vector3.one, Go("Windows").transform.localScale);
		Assert.False(change.touch.ARscene);
	}
}
