using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vuforia;
using Xunit;
using Status = Vuforia.TrackableBehaviour.Status;

// The `Card` scene, driven as a user drives it: tracking, touches and the scene's buttons.
public class CardSceneTests : SceneTest
{
    public CardSceneTests()
    {
        CameraOn();
        EngineHost.LoadScene("Card");
    }

    public override void Dispose()
    {
        base.Dispose();
        CameraOn();
    }

    // The device camera and ARCamSet.cam are static: every test starts (and leaves) them running, as a scene starts.
    static void CameraOn()
    {
        if (!CameraDevice.Instance.IsActive())
        {
            ARCamSet.cam = false;
            ARCamSet.SetCameraDevice(true);
        }
        ARCamSet.cam = true;
    }

    static Transform T(string name) { return Go(name).transform; }
    static void Track(Status status) { Get<ImageTargetBehaviour>("ImageTarget").SetStatus(status); }

    // A second finger lands at x = from and moves to x = to (the first holds at 100), then both lift.
    static void Pinch(float from, float to)
    {
        EngineHost.SetTouches(Finger(0, TouchPhase.Stationary, 100, 500), Finger(1, TouchPhase.Began, from, 500));
        EngineHost.Frame();
        EngineHost.SetTouches(Finger(0, TouchPhase.Stationary, 100, 500), Finger(1, TouchPhase.Moved, to, 500));
        EngineHost.Frame();
        EngineHost.SetTouches();
        EngineHost.Frame();
    }

    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
    {
        Assert.True(Vector3.Distance(expected, actual) < tolerance, "expected " + expected + ", got " + actual);
    }

    static float Pulse() { return 1 + Mathf.Sin(Time.time * 5) * 0.1f; }

    int Count(string line) { return reports.Count(r => r == line); }

    // Job 5
    [Fact]
    public void Found_drops_the_card_and_shows_the_scene_lost_hides_it()
    {
        Transform card = T("Imagecard");
        GameObject scence = Go("Scence"), prompt = Go("ScanPrompt");
        Assert.False(scence.activeSelf);

        Track(Status.TRACKED);
        Assert.True(scence.activeSelf);
        Assert.False(prompt.activeSelf);
        Assert.Equal(10, card.position.y, 3);
        EngineHost.Advance(0.5f);
        Assert.InRange(card.position.y, 7.2f, 7.8f); // InQuad: a quarter of the way at half time
        EngineHost.Advance(0.6f);
        Assert.Equal(0, card.position.y, 3);

        Track(Status.NOT_FOUND);
        Assert.False(scence.activeSelf);
        Assert.True(prompt.activeSelf);

        // Lost during the drop: the drop stops, and the next find drops the card again.
        Track(Status.TRACKED);
        EngineHost.Advance(0.5f);
        Track(Status.NOT_FOUND);
        EngineHost.Advance(1f);
        Track(Status.TRACKED);
        Assert.True(scence.activeSelf);
        Assert.Equal(10, card.position.y, 3);
    }

    // Job 5: the marker pulses until the drop has completed, and again after a loss.
    [Fact]
    public void The_marker_pulses_while_not_found()
    {
        Transform focus = T("Focusimage");
        EngineHost.Advance(0.1f);
        Assert.Equal(Pulse(), focus.localScale.x, 4);
        Track(Status.TRACKED);
        EngineHost.Advance(0.5f);
        Assert.Equal(Pulse(), focus.localScale.y, 4);
        Assert.NotEqual(1f, focus.localScale.y);

        EngineHost.Advance(0.6f);
        Vector3 still = focus.localScale;
        EngineHost.Advance(0.3f);
        Assert.Equal(still, focus.localScale);

        Track(Status.NOT_FOUND);
        EngineHost.Advance(0.1f);
        Assert.Equal(Pulse(), focus.localScale.z, 4);
    }

    // Job 9
    [Fact]
    public void Viewer_turns_the_model_when_found_glides_on_lost_then_orbits_and_zooms()
    {
        Transform cam = T("Camera"), content = T("Content"), showcase = T("Showcase"), view = T("ShowcaseView");
        Track(Status.TRACKED);
        Near(T("ARCamera").position, cam.position);
        EngineHost.SetTouches(Finger(0, TouchPhase.Moved, 900, 500, 10.8f)); // 1 % of the height: +1° a frame
        EngineHost.Advance(0.5f);
        Assert.InRange(content.localEulerAngles.y, 10f, 30f);

        EngineHost.SetTouches();
        Track(Status.NOT_FOUND);
        Near(Vector3.zero, content.localEulerAngles);
        EngineHost.Advance(0.6f);
        Near(view.position, cam.position);
        Assert.Equal(5, Vector3.Distance(cam.position, showcase.position), 3);

        EngineHost.SetAxis("Mouse X", 1);
        EngineHost.SetTouches(Finger(0, TouchPhase.Moved, 900, 500));
        EngineHost.Advance(0.25f); // 15 frames of rotateSpeed 2°
        Vector3 from = view.position - showcase.position, to = cam.position - showcase.position;
        Assert.Equal(30, Vector3.Angle(new Vector3(from.x, 0, from.z), new Vector3(to.x, 0, to.z)), 1);
        Assert.Equal(5, to.magnitude, 3);

        Pinch(500, 900);
        Assert.Equal(4, Vector3.Distance(cam.position, showcase.position), 3); // spread 400 px: 400/800 × scallSpeed 2
        Near(showcase.position, cam.position + cam.forward * 4);
    }

    [Fact]
    public void Viewer_limits_tilt_pitch_and_zoom()
    {
        Transform cam = T("Camera"), content = T("Content"), showcase = T("Showcase");
        // Found: a drag tilts the model back at most 10° and forward at most 30°.
        Track(Status.TRACKED);
        EngineHost.SetTouches(Finger(0, TouchPhase.Moved, 900, 500, 0, 108));
        EngineHost.Advance(1f);
        Assert.Equal(350, content.localEulerAngles.x, 2);
        EngineHost.SetTouches(Finger(0, TouchPhase.Moved, 900, 500, 0, -108));
        EngineHost.Advance(2f);
        Assert.Equal(30, content.localEulerAngles.x, 2);

        // Lost: the orbit cannot take the camera below the model's level, and zoom stays within Min/MaxDistance.
        EngineHost.SetTouches();
        Track(Status.NOT_FOUND);
        EngineHost.Advance(0.6f);
        EngineHost.SetAxis("Mouse Y", 1);
        EngineHost.SetTouches(Finger(0, TouchPhase.Moved, 900, 500));
        EngineHost.Advance(1f);
        Assert.InRange(cam.position.y - showcase.position.y, 0f, 0.2f);
        Pinch(1900, 110);
        Pinch(1900, 110); // 5 + 2 × 4.475, clamped
        Assert.Equal(10, Vector3.Distance(cam.position, showcase.position), 3);
    }

    [Fact]
    public void A_find_during_the_glide_stops_it_and_the_viewer_needs_ARscene()
    {
        Transform cam = T("Camera"), rig = T("ARCamera");
        Track(Status.TRACKED);
        Track(Status.NOT_FOUND);
        EngineHost.Advance(0.2f);
        Track(Status.TRACKED);
        EngineHost.Advance(0.5f);
        Near(rig.position, cam.position);
        Assert.False(Get<TouchControl>("Viewer").Camove);

        // With ARscene off (inspector), tracking leaves the camera alone.
        Get<TouchControl>("Viewer").ARscene = false;
        Track(Status.NOT_FOUND);
        EngineHost.Advance(0.6f);
        Near(rig.position, cam.position);
    }

    [Fact]
    public void ScaleValue_eases_the_model_down_to_the_clamped_slider_value()
    {
        TouchControl viewer = Get<TouchControl>("Viewer");
        Transform content = T("Content");
        viewer.ScaleValue(); // slider 0.5 × scallSpeed 2 = 1
        Assert.Equal(-0.1f, content.localPosition.y, 4);
        Get<UnityEngine.UI.Slider>("Slider").value = 0.1f; // 0.2, clamped up to scalemin 0.5
        content.localPosition = Vector3.zero;
        viewer.ScaleValue();
        Assert.Equal(-0.05f, content.localPosition.y, 4);
    }

    // Job 11
    [Fact]
    public void Camera_device_turns_off_and_on_and_a_held_finger_refocuses()
    {
        const string focus = "Vuforia CameraDevice.SetFocusMode(FOCUS_MODE_CONTINUOUSAUTO) -> True";
        ARCamSet.SetCameraDevice(false);
        ARCamSet.SetCameraDevice(false);
        Assert.Equal(1, Count("Vuforia CameraDevice.Stop() -> True"));
        Assert.Equal(1, Count("Vuforia CameraDevice.Deinit() -> True"));
        EngineHost.SetTouches(Finger(0, TouchPhase.Stationary, 500, 500));
        EngineHost.Frame();
        Assert.DoesNotContain(reports, r => r.Contains("SetFocusMode"));

        ARCamSet.SetCameraDevice(true);
        ARCamSet.SetCameraDevice(true);
        Assert.Equal(1, Count("Vuforia CameraDevice.Init(CAMERA_BACK) -> True"));
        Assert.Equal(1, Count("Vuforia CameraDevice.SelectVideoMode(MODE_OPTIMIZE_SPEED) -> True"));
        Assert.Equal(1, Count("Vuforia CameraDevice.Start() -> True"));
        EngineHost.Frame();
        Assert.Equal(2, Count(focus)); // Main (not found yet) and ARCamSet

        // Once the card is found only ARCamSet refocuses; a moving finger refocuses nothing.
        EngineHost.SetTouches();
        Track(Status.TRACKED);
        EngineHost.Advance(1.1f);
        EngineHost.SetTouches(Finger(0, TouchPhase.Stationary, 500, 500));
        EngineHost.Frame();
        Assert.Equal(3, Count(focus));
        EngineHost.SetTouches(Finger(0, TouchPhase.Moved, 500, 500));
        EngineHost.Frame();
        Assert.Equal(3, Count(focus));
    }

    [Fact]
    public void Turning_on_does_nothing_until_the_camera_was_turned_off_once()
    {
        CameraDevice.Instance.Stop(); // stopped by someone else: cam is still true
        reports.Clear();
        ARCamSet.SetCameraDevice(true);
        Assert.DoesNotContain(reports, r => r.Contains("Start()"));
        Assert.True(ARCamSet.cam);
    }

    // Job 13: the tracking relays.
    [Fact]
    public void Tracking_relays_fire_found_or_lost_and_switch_renderers_and_colliders()
    {
        GameObject target = Go("ImageTarget");
        Renderer[] renderers = target.GetComponentsInChildren<Renderer>(true);
        Collider[] colliders = target.GetComponentsInChildren<Collider>(true);
        WireframeBehaviour[] wires = target.GetComponentsInChildren<WireframeBehaviour>(true);
        Assert.Equal(4, renderers.Length);

        Track(Status.TRACKED);
        Track(Status.NOT_FOUND);
        Assert.False(Go("Scence").activeSelf); // Lost reached Main
        Assert.All(renderers, r => Assert.False(r.enabled));
        Assert.All(colliders, c => Assert.False(c.enabled));
        Assert.All(wires, w => Assert.False(w.enabled));
        Assert.True(Get<MeshRenderer>("Showcase").enabled); // not under the target
        Assert.Equal(2, Count("Trackable ImageTarget lost")); // both handlers

        Track(Status.DETECTED);
        Assert.True(Go("Scence").activeSelf); // Found reached Main
        Assert.All(renderers, r => Assert.True(r.enabled));
        Assert.All(colliders, c => Assert.True(c.enabled));
        Assert.All(wires, w => Assert.True(w.enabled));
        Assert.Equal(4, Count("Trackable ImageTarget found"));
    }

    [Fact]
    public void Every_change_fires_again_and_extended_tracking_is_lost_for_the_wireframe_handler()
    {
        Transform card = T("Imagecard");
        Track(Status.DETECTED);
        EngineHost.Advance(0.5f);
        Track(Status.TRACKED); // a second Found restarts the drop
        Assert.Equal(10, card.position.y, 3);

        // Extended tracking: the relay fires Found and shows, then the wireframe handler (registered second) hides.
        reports.Clear();
        Track(Status.EXTENDED_TRACKED);
        Assert.Equal(new[] { "Trackable ImageTarget found", "Trackable ImageTarget lost" },
            reports.Where(r => r.StartsWith("Trackable")));
        Assert.True(Go("Scence").activeSelf);
        Assert.False(Get<MeshRenderer>("Model").enabled);
        Assert.False(Get<WireframeBehaviour>("Model").enabled);
    }

    // Job 13: the sprite animation steps one frame per `time` (0.1 s) of physics steps and loops.
    [Fact]
    public void Sprite_animation_steps_its_frames()
    {
        SpriteRenderer sprite = Get<SpriteRenderer>("Sprite");
        Track(Status.TRACKED);
        EngineHost.Advance(0.25f);
        Assert.Equal("frame2", sprite.sprite.name);
        EngineHost.Advance(0.1f);
        Assert.Equal("frame3", sprite.sprite.name);
        EngineHost.Advance(0.1f);
        Assert.Equal("frame0", sprite.sprite.name);
    }

    [Fact]
    public void Sprite_animation_pauses_rewinds_holds_its_last_frame_and_scales_by_the_camera()
    {
        SeldadorSpriteCtrl ctrl = Get<SeldadorSpriteCtrl>("Sprite");
        SpriteRenderer sprite = Get<SpriteRenderer>("Sprite");
        Track(Status.TRACKED);
        EngineHost.Advance(0.15f);
        ctrl.StopAnim();
        EngineHost.Advance(0.3f);
        Assert.Equal("frame1", sprite.sprite.name);
        ctrl.PlayAnim();
        EngineHost.Advance(0.1f);
        Assert.Equal("frame2", sprite.sprite.name);
        ctrl.ReSet();
        EngineHost.Advance(0.05f);
        Assert.Equal("frame0", sprite.sprite.name);
        ctrl.loop = false;
        EngineHost.Advance(1f);
        Assert.Equal("frame3", sprite.sprite.name);

        // With a camera: scaleRate 0.5 × fov 60 on the flagged axes, its negation on the others.
        ctrl.cam = Get<Camera>("Camera");
        ctrl.scaleX = false;
        EngineHost.Advance(0.05f);
        Assert.Equal(new Vector3(-30, 30, 30), T("Sprite").localScale);

        // The scale type takes runtime / time, clamped to MaxScale 2, off the flagged axes.
        ctrl.CtrlType = SeldadorSpriteCtrlType.KSCT_SCALE;
        ctrl.ReSet();
        EngineHost.Advance(0.5f);
        Assert.Equal(new Vector3(-30, 28, 28), T("Sprite").localScale);
    }

    // Job 13: the billboard.
    [Fact]
    public void Billboard_faces_the_camera()
    {
        Transform sign = T("Sprite"), cam = T("Camera");
        Track(Status.TRACKED);
        T("ARCamera").rotation = Quaternion.Euler(30, 20, 0);
        EngineHost.Frame();
        Near(cam.forward, sign.forward);
        Near(cam.up, sign.up);

        Get<BE.BEBillboard3D>("Sprite").UsePosition = true;
        EngineHost.Frame();
        Near((sign.position - cam.position).normalized, sign.forward);
    }

    // Job 13: GroundMaterial.
    [Fact]
    public void GroundChange_puts_the_chosen_material_on_the_ground()
    {
        GroundMaterial grounds = Get<GroundMaterial>("Main");
        grounds.GroundChange(1);
        Assert.Equal("Stone", Get<MeshRenderer>("Ground").material.name);
        grounds.GroundChange(0);
        Assert.Same(grounds.Material[0], Get<MeshRenderer>("Ground").material);
    }
}
