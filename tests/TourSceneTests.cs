/*
 * Drives the Tour scene end to end through the same public methods its buttons call, with
 * simulated time, frames, touches and Vuforia target statuses coming from EngineHost. Each test
 * starts from a freshly loaded scene, because xUnit builds a new instance per test and the
 * constructor reloads it. Scan brings the scene to scanning and Reveal to a fully revealed target,
 * while Touch and Tap feed touches for exactly one frame. Assertions read panel alphas, positions,
 * animator states and the shared reports list, and pin the timing the scene's tweens and
 * coroutines keep.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;
using Xunit;

// The Tour scene driven as a visitor drives it: buttons call the scripts' public methods, the camera reports targets.
public class TourSceneTests : SceneTest
{
    public TourSceneTests()
    {
        // Loading the scene then advancing one second lets its start-up run before any test acts
        // on it.
        EngineHost.LoadScene("Tour");
        EngineHost.Advance(1f);
    }

    /// <summary>
    /// Looked up by object name on every access, so it always refers to the component in the scene
    /// loaded for this test.
    /// </summary>
    static ARcontroler Ar { get { return Get<ARcontroler>("ARcontroler"); } }
    /// <summary>
    /// Tests read 0 as the revealed content and 100 as the parked content.
    /// </summary>
    static float ContentY { get { return Go("Content").transform.localPosition.y; } }
    /// <summary>
    /// The target object's name is built from the number, so Track(1, ...) reaches "Target1". The
    /// bool from SetStatus is asserted false while tracking is off during the intro, and true once
    /// targets are enabled.
    /// </summary>
    static bool Track(int target, TrackableBehaviour.Status status) { return Get<ImageTargetBehaviour>("Target" + target).SetStatus(status); }
    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
    {
        // Compares by Euclidean distance rather than per component. The message prints both
        // vectors, so a miss shows how far off the position was.
        Assert.True(Vector3.Distance(expected, actual) < tolerance, "expected " + expected + ", got " + actual);
    }

    // Start button, then Skip: the AR panel with tracking on.
    static void Scan()
    {
        // Panel 1 is the AR panel, and its cover fade takes 0.5 s in and 0.5 s out, so 1.1 s lets
        // the change finish.
        Get<UIChange>("UIChange").Change(1);
        EngineHost.Advance(1.1f);
        // Skipping the intro lowers the narration panel. Targets are enabled only once it is down,
        // which the 0.6 s wait covers.
        Ar.SkipOpen();
        EngineHost.Advance(0.6f);
    }

    // Target shown until the content is revealed, the buttons are out and the bird sits at the target's spot.
    static void Reveal(int target)
    {
        // The assert makes a call made too early, while tracking is still off, fail here rather
        // than in a later check.
        Assert.True(Track(target, TrackableBehaviour.Status.TRACKED));
        // Seven seconds covers the content rise, the buttons sliding in and the bird's flight to
        // the target's perch.
        EngineHost.Advance(7f);
    }

    static void Touch(params Touch[] touches)
    {
        // The touches are set for a single frame and then cleared. A Began touch is therefore seen
        // once, not repeated on every later frame.
        EngineHost.SetTouches(touches);
        EngineHost.Frame();
        EngineHost.SetTouches();
    }

    static void Tap(string name)
    {
        // Projects the object's world position through the scene camera. The tap lands where a
        // visitor would see the object, and the depth from z is dropped.
        Vector3 p = Get<Camera>("Camera").WorldToScreenPoint(Go(name).transform.position);
        Touch(new Touch { position = new Vector2(p.x, p.y), phase = TouchPhase.Began });
    }

    [Fact]
    public void UIChange_swaps_panels_behind_the_cover_and_fires_start_and_end_events()
    {
        CanvasGroup cover = Get<CanvasGroup>("Cover"), menu = Get<CanvasGroup>("Menu"), arPanel = Get<CanvasGroup>("ARPanel");
        // Before any change, the cover is transparent and the AR panel is inactive.
        Assert.Equal(0f, cover.alpha, 3);
        Assert.False(arPanel.gameObject.activeSelf);

        Get<UIChange>("UIChange").Change(1);
        // The target panel is activated at once, and the cover takes input while the menu loses
        // it, so nothing can be clicked during the swap.
        Assert.True(arPanel.gameObject.activeSelf);
        Assert.True(Go("GuideBird").activeSelf); // panel 1's start event began the intro
        Assert.True(cover.blocksRaycasts);
        Assert.False(menu.blocksRaycasts);
        // Half way through, the cover is opaque and the panels have swapped alpha behind it, so
        // the visitor never sees both.
        EngineHost.Advance(0.5f);
        Assert.Equal(1f, cover.alpha, 3);
        Assert.Equal((0f, 1f), (menu.alpha, arPanel.alpha));
        // After the second half second the cover has faded out again, and only then does the AR
        // panel take input.
        EngineHost.Advance(0.5f);
        Assert.Equal(0f, cover.alpha, 3);
        Assert.True(arPanel.blocksRaycasts);
        Assert.False(cover.blocksRaycasts);

        Get<UIChange>("UIChange").Change(0);
        // At 0.9 s the cover has not yet cleared, so panel 1's end event has not run. By 1.1 s it
        // has run and the guide is hidden.
        EngineHost.Advance(0.9f);
        Assert.True(Go("GuideBird").activeSelf); // panel 1's end event waits for the cover to clear
        EngineHost.Advance(0.2f);
        Assert.False(Go("GuideBird").activeSelf);
        Assert.Equal((1f, 0f), (menu.alpha, arPanel.alpha));
        Assert.True(menu.blocksRaycasts);

        // Back to the menu while the change to panel 1 still runs: the menu is shown.
        Get<UIChange>("UIChange").Change(1);
        EngineHost.Advance(0.3f);
        // A change requested 0.3 s into the previous one wins. After 1.1 s only the menu is
        // visible and takes input.
        Get<UIChange>("UIChange").Change(0);
        EngineHost.Advance(1.1f);
        Assert.Equal((1f, 0f), (menu.alpha, arPanel.alpha));
        Assert.True(menu.blocksRaycasts);
        Assert.False(arPanel.blocksRaycasts);
    }

    [Fact]
    public void Intro_flies_the_guide_types_the_narration_then_enables_tracking()
    {
        Get<UIChange>("UIChange").Change(1);
        // Half a second in, the guide model is already in its flying loop.
        EngineHost.Advance(0.5f);
        Assert.Equal("Fly_Loop", Get<Animator>("GuideBirdModel").CurrentState);
        Assert.False(Track(0, TrackableBehaviour.Status.TRACKED)); // no tracking during the intro
        // By 6.5 s the narration panel has risen to y = 0 and the audio and typed text have begun.
        EngineHost.Advance(6f);
        Assert.Equal("startOpen", Get<Animator>("GuideBirdModel").CurrentState);
        Assert.Equal(0f, Get<RectTransform>("NarrationPanel").anchoredPosition.y, 1);
        Assert.True(Get<AudioSource>("NarrationAudio").isPlaying);
        Assert.NotEmpty(Get<Text>("Narration").text);
        // With the arguments in this order, the check is that the text typed so far is a prefix of
        // the greeting.
        Assert.StartsWith(Get<Text>("Narration").text, "Hello! I am your guide.");

        // At 20.5 s the narration has ended on its last line. The panel is back down at -250,
        // tracking is on and the music is at 0.3.
        EngineHost.Advance(14f);
        Assert.Equal("Point the camera at a picture.", Get<Text>("Narration").text);
        Assert.Equal(-250f, Get<RectTransform>("NarrationPanel").anchoredPosition.y, 1);
        Assert.True(Go("ScanPrompt").activeSelf);
        Assert.True(Ar.ARscene);
        Assert.False(Go("GuideBird").activeSelf);
        Assert.True(Get<ImageTargetBehaviour>("Target0").enabled);
        Assert.Equal(0.3f, Get<AudioSource>("Music").volume, 2);
    }

    [Fact]
    public void SkipOpen_ends_the_intro_at_once_and_enables_tracking_once_the_panel_is_down()
    {
        Get<UIChange>("UIChange").Change(1);
        EngineHost.Advance(6f);
        // Skipping six seconds into the intro stops the guide and the audio at once and shows the
        // scan prompt.
        Ar.SkipOpen();
        Assert.False(Go("GuideBird").activeSelf);
        Assert.False(Get<AudioSource>("NarrationAudio").isPlaying);
        Assert.True(Go("ScanPrompt").activeSelf);
        Assert.True(Ar.ARscene);
        // Right after the skip, tracking is still off. It comes on only after the 0.6 s the
        // narration panel takes to go down.
        Assert.False(Get<ImageTargetBehaviour>("Target0").enabled);
        EngineHost.Advance(0.6f);
        Assert.Equal(-250f, Get<RectTransform>("NarrationPanel").anchoredPosition.y, 1);
        Assert.True(Get<ImageTargetBehaviour>("Target0").enabled);
        Assert.True(Get<JTDefaultTrackableEventHandler>("Target0").enabled);
        // Until a target is found the scan marker pulses.
        float[] scales = Enumerable.Range(0, 12).Select(i => { EngineHost.Frame(); return Go("FocusMarker").transform.localScale.x; }).ToArray();
        // The twelve sampled scales stay within 0.9 to 1.1, allowing a small float margin. They
        // must also vary by more than 0.05, so a marker frozen at 1 fails.
        Assert.All(scales, s => Assert.InRange(s, 0.899f, 1.101f));
        Assert.True(scales.Max() - scales.Min() > 0.05f);
    }

    [Fact]
    public void Found_target_reveals_content_and_buttons_flies_the_bird_and_its_hotspot_opens_the_window()
    {
        Scan();
        Vector3 shown = Go("ShotButton").transform.localPosition;
        // Finding the target hides the prompt, shows the scene and writes a report in the same
        // call, before any frame runs.
        Assert.True(Track(0, TrackableBehaviour.Status.TRACKED));
        Assert.False(Go("ScanPrompt").activeSelf);
        Assert.True(Go("Scene").activeSelf);
        Assert.Contains("Trackable Target0 found", reports);
        // The content takes 1.25 s to rise from 100 to 0, and only then is Found set.
        EngineHost.Advance(1.25f);
        Assert.True(Ar.Found);
        Assert.Equal(0f, ContentY, 3);
        // One more second slides the shot button in to x = -860, fully visible and clickable.
        EngineHost.Advance(1f);
        Assert.Equal(1f, Get<CanvasGroup>("ShotButton").alpha, 3);
        Assert.True(Get<CanvasGroup>("ShotButton").blocksRaycasts);
        Assert.Equal(-860f, Go("ShotButton").transform.localPosition.x, 1);
        // By 7.25 s after the find, the bird has reached Perch0. The scenery animator has also
        // been triggered and the hotspot has grown to a scale of 0.2.
        EngineHost.Advance(5f);
        Near(Go("Perch0").transform.position, Go("Bird").transform.position);
        Assert.Contains("SetTrigger 01", Get<Animator>("Scenery0").Calls);
        Assert.True(Go("Hotspot0").activeSelf);
        Near(Vector3.one * 0.2f, Go("Hotspot0").transform.localScale);

        // The tap hides the hotspot at once. The window fades in over 1.3 s, hiding the shot
        // button and lowering the music from 0.3 to 0.05.
        Tap("Hotspot0");
        Assert.False(Go("Hotspot0").activeSelf);
        EngineHost.Advance(1.3f);
        CanvasGroup window = Get<CanvasGroup>("InfoWindow");
        Assert.Equal(1f, window.alpha, 3);
        Assert.True(window.blocksRaycasts);
        Assert.Equal(0f, Get<CanvasGroup>("ShotButton").alpha, 3);
        Assert.Equal(0.05f, Get<AudioSource>("Music").volume, 2);

        // Closing the window brings the hotspot back after its 1.3 s fade. The shot button, input
        // and music return one second later.
        Ar.windowsshowhide(false);
        EngineHost.Advance(1.3f);
        Assert.Equal(0f, window.alpha, 3);
        Assert.False(window.blocksRaycasts);
        Assert.True(Go("Hotspot0").activeSelf);
        EngineHost.Advance(1f);
        Assert.Equal(1f, Get<CanvasGroup>("ShotButton").alpha, 3);
        Assert.False(Get<CanvasGroup>("Cover").blocksRaycasts);
        Assert.Equal(0.3f, Get<AudioSource>("Music").volume, 2);
    }

    [Fact]
    public void Back_and_OpenCam_return_to_scanning()
    {
        Scan();
        Reveal(0);
        // Back takes effect in the same call: Found is cleared, the content is parked at 100 and
        // the scene and hotspot are hidden.
        Ar.Back();
        Assert.False(Ar.Found);
        Assert.Equal(100f, ContentY, 3);
        Assert.False(Go("Scene").activeSelf);
        Assert.False(Go("Hotspot0").activeSelf);
        // After 1.1 s the scan prompt is back at full alpha. The shot button stays hidden.
        EngineHost.Advance(1.1f);
        Assert.True(Go("ScanPrompt").activeSelf);
        Assert.Equal(1f, Get<CanvasGroup>("ScanPrompt").alpha, 3);
        Assert.Equal(0f, Get<CanvasGroup>("ShotButton").alpha, 3);
        // Still scanning: the target, shown again, reveals the content again.
        Track(0, TrackableBehaviour.Status.NOT_FOUND);
        Track(0, TrackableBehaviour.Status.TRACKED);
        // 1.3 s is longer than the 1.25 s content rise, so the second find completes.
        EngineHost.Advance(1.3f);
        Assert.True(Ar.Found);

        // Clearing the reports leaves only what OpenCam itself writes for the two Contains checks.
        reports.Clear();
        // Stopping the camera disables the target, parks the content and clears ARscene in the
        // same call.
        Ar.OpenCam(false);
        Assert.Contains("Vuforia CameraDevice.Stop() -> True", reports);
        Assert.False(Get<ImageTargetBehaviour>("Target0").enabled);
        Assert.Equal(100f, ContentY, 3);
        Assert.False(Ar.ARscene);
        Ar.OpenCam(true);
        Assert.Contains("Vuforia CameraDevice.Start() -> True", reports);
        // After restarting the camera, the target is enabled again and the prompt shown only once
        // 1.1 s have passed.
        EngineHost.Advance(1.1f);
        Assert.True(Get<ImageTargetBehaviour>("Target0").enabled);
        Assert.True(Go("ScanPrompt").activeSelf);
        Assert.True(Ar.ARscene);
    }

    [Fact]
    public void Lost_before_the_reveal_ends_parks_the_content_and_shows_the_scan_prompt_again()
    {
        Scan();
        Track(0, TrackableBehaviour.Status.TRACKED);
        // Half a second is part way through the 1.25 s content rise.
        EngineHost.Advance(0.5f);
        // Losing the target mid-rise parks the content at 100 at once and brings the prompt back
        // at full alpha.
        Track(0, TrackableBehaviour.Status.NOT_FOUND);
        Assert.Equal(100f, ContentY, 3);
        Assert.False(Go("Scene").activeSelf);
        Assert.True(Go("ScanPrompt").activeSelf);
        Assert.Equal(1f, Get<CanvasGroup>("ScanPrompt").alpha);
        // 1.5 s after the find, past the full rise time, Found is still false.
        EngineHost.Advance(1f);
        Assert.False(Ar.Found); // the stopped reveal never completes
    }

    [Fact]
    public void Lost_after_the_reveal_keeps_the_content_and_glides_the_camera_to_the_spot_for_orbit_and_zoom()
    {
        Scan();
        Reveal(0);
        // Once revealed, losing the target keeps the content in place at y = 0.
        Track(0, TrackableBehaviour.Status.NOT_FOUND);
        Assert.Equal(0f, ContentY, 3);
        Assert.True(Go("Scene").activeSelf);
        // Within 0.6 s the camera has glided to the View0 position.
        EngineHost.Advance(0.6f);
        Transform cam = Go("Camera").transform, spot = Go("Spot0").transform;
        Near(Go("View0").transform.position, cam.position);
        float before = Vector3.Distance(cam.position, spot.position);
        // The two fingers start 200 px apart and move out to 400 px apart. That pinch brings the
        // camera 0.25 closer to the spot.
        Touch(new Touch { fingerId = 0, position = new Vector2(800, 500), phase = TouchPhase.Began },
            new Touch { fingerId = 1, position = new Vector2(1000, 500), phase = TouchPhase.Began });
        Touch(new Touch { fingerId = 0, position = new Vector2(700, 500), phase = TouchPhase.Moved },
            new Touch { fingerId = 1, position = new Vector2(1100, 500), phase = TouchPhase.Moved });
        EngineHost.Frame();
        Assert.Equal(before - 0.25f, Vector3.Distance(cam.position, spot.position), 3);
    }

    [Fact]
    public void Another_target_sends_the_bird_to_its_spot_and_retracts_the_old_hotspot()
    {
        Scan();
        Reveal(0);
        // The new find retracts the old hotspot at once and records 1 in oldbtn.
        Track(1, TrackableBehaviour.Status.TRACKED);
        Assert.False(Go("Hotspot0").activeSelf);
        Assert.Equal(1, Ar.oldbtn);
        // After six seconds the bird is at Perch1, Hotspot1 is out and the figure's animator has
        // been triggered.
        EngineHost.Advance(6f);
        Near(Go("Perch1").transform.position, Go("Bird").transform.position);
        Assert.True(Go("Hotspot1").activeSelf);
        Assert.Contains("SetTrigger 01", Get<Animator>("Figure1").Calls);
    }

    [Fact]
    public void Revealed_model_turns_with_a_drag_and_sinks_with_the_slider()
    {
        Scan();
        Reveal(0);
        Transform model = Go("Scene").transform;
        // A Moved touch with a 100 px horizontal delta, fed on two frames.
        Touch drag = new Touch { position = new Vector2(900, 500), deltaPosition = new Vector2(100, 0), phase = TouchPhase.Moved };
        Touch(drag);
        Touch(drag);
        Assert.Equal(3.7f, model.localEulerAngles.y, 1); // 10 % of 100/1080*800/2 degrees
        // ScaleValue is called as the slider's handler would be. A value of 0.5 sinks the model to
        // y = -0.05.
        Get<Slider>("ScaleSlider").value = 0.5f;
        Get<ARControll_new>("ARControll").ScaleValue();
        Assert.Equal(-0.05f, model.localPosition.y, 3);
    }

    [Fact]
    public void Spot_5_window_pauses_model_input_until_it_closes()
    {
        Scan();
        Reveal(5);
        // Opening the spot 5 window clears ARFound at once, so drags and the slider no longer move
        // the model.
        Tap("Hotspot5");
        Assert.False(Get<ARControll_new>("ARControll").ARFound);
        EngineHost.Advance(1.3f);
        // BtnReset closes the window. After its 1.3 s fade, ARFound is set again and the hotspot
        // is back.
        Ar.BtnReset();
        EngineHost.Advance(1.3f);
        Assert.True(Get<ARControll_new>("ARControll").ARFound);
        Assert.True(Go("Hotspot5").activeSelf);
    }

    [Fact]
    public void Back_before_a_find_returns_to_the_menu_and_ignores_targets()
    {
        Scan();
        // Back before any find hides the prompt at once, and the menu is fully shown after 1.1 s.
        Ar.Back();
        Assert.False(Go("ScanPrompt").activeSelf);
        EngineHost.Advance(1.1f);
        Assert.Equal(1f, Get<CanvasGroup>("Menu").alpha, 3);
        // The target still accepts the status. Even so, the content stays parked and Found stays
        // false, because scanning has ended.
        Assert.True(Track(0, TrackableBehaviour.Status.TRACKED));
        EngineHost.Advance(1.3f);
        Assert.Equal(100f, ContentY, 3);
        Assert.False(Ar.Found);
    }

    [Fact]
    public void Scenes3_photo_is_previewed_and_saved_to_the_gallery_straight_away()
    {
        Scan();
        PreviewCapture capture = Get<PreviewCapture>("PreviewCapture");
        CanvasGroup preview = Get<CanvasGroup>("PhotoPreview"), arPanel = Get<CanvasGroup>("ARPanel");
        // While the shot is taken, the AR panel is hidden and the watermark shown, so only the
        // scene and the watermark are captured. A first copy is saved under persistentDataPath
        // with the shot's file name prefix.
        capture.Shot();
        Assert.Equal(0f, arPanel.alpha);
        Assert.True(Go("Watermark").activeSelf);
        string file = Path.Combine(Application.persistentDataPath, "QuaneroHeart_");
        Assert.Contains(reports, r => r.StartsWith("CaptureAndSave: saved " + file));
        // After 0.6 s the photo sprite is loaded. After a further 0.5 s the copy is in the
        // gallery, the path points into it, the preview takes input and the watermark is gone.
        EngineHost.Advance(0.6f);
        Assert.NotNull(Get<Image>("Photo").sprite);
        EngineHost.Advance(0.5f);
        string gallery = Path.Combine(CaptureAndSave.GalleryFolder, "QuaneroHeart_");
        Assert.Contains(reports, r => r.StartsWith("CaptureAndSave: saved " + gallery));
        Assert.StartsWith(gallery, capture.path);
        Assert.Equal(1f, preview.alpha);
        Assert.True(preview.blocksRaycasts);
        Assert.False(Go("Watermark").activeSelf);

        // Closing the preview fades it out over 0.6 s and gives the AR panel back its alpha and
        // input.
        capture.CloseShotImage();
        EngineHost.Advance(0.6f);
        Assert.Equal((0f, 1f), (preview.alpha, arPanel.alpha));
        Assert.True(arPanel.blocksRaycasts);
    }
}
