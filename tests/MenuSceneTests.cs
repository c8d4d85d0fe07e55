// Boot (job 1), start menu (job 2), scene change through Loading (job 3), Soundplay.play (job 13), the DOTween demos
// (job 14), and the host's command rules, driven through the host's scenes and commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuSceneTests : SceneTest
{
    /// <summary>
    /// Each test instance gets its own temp folder under a random name, so runs never share copied
    /// files; Dispose removes the whole tree.
    /// </summary>
    readonly string data = Path.Combine(Path.GetTempPath(), "menu-tests-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Captured by a field initializer, which runs before the SceneTest constructor, so Dispose can
    /// hand back the folder that was in place before this test swapped in its own.
    /// </summary>
    readonly string oldData = EngineHost.DataFolder;

    public MenuSceneTests()
    {
        // The base constructor has already registered the scenes and reset the host by the time
        // this runs, so every scene this test loads uses the temporary folder.
        EngineHost.DataFolder = data;
    }

    public override void Dispose()
    {
        // The report listener is unhooked and the host reset before the old folder is restored;
        // the Exists check stops a test that never wrote anything from throwing on the recursive
        // delete.
        base.Dispose();
        EngineHost.Reset();
        EngineHost.DataFolder = oldData;
        if (Directory.Exists(data))
            Directory.Delete(data, true);
    }

    /// <summary>
    /// Builds root/Vuforia/&lt;data set&gt;&lt;ext&gt;, so the persistent and streaming copies of
    /// the .dat and .xml files are always checked through one path rule.
    /// </summary>
    static string DataSet(string root, string ext) { return Path.Combine(root, "Vuforia", "Chiayi_Trainstation" + ext); }

    /// <summary>
    /// Compares by distance with a 0.01 tolerance, so a tween that ends a hair off its target still
    /// passes; the message prints both vectors.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) { Assert.True(Vector3.Distance(expected, actual) < 0.01f, expected + " != " + actual); }

    static void WaitForMain()
    {
        // Steps frames until Main opens, capped at 6 s of engine time so a boot that never
        // finishes fails the assertion instead of looping forever.
        while (EngineHost.ActiveScene != "Main" && Time.time < 6f)
            EngineHost.Frame();
        Assert.Equal("Main", EngineHost.ActiveScene);
    }

    // ---- job 1 ----

    [Fact]
    public void Boot_fills_the_bar_to_100_then_opens_Main()
    {
        EngineHost.LoadScene("Boot");
        Image bar = Get<Image>("Bar");
        Text text = Get<Text>("LoadText");
        EngineHost.Advance(1f);
        // Half full after one second means the bar fills at about 0.5 per second, which puts full
        // at 2 s; the 2 to 2.1 s check at the end confirms that rate.
        Assert.InRange(bar.fillAmount, 0.45f, 0.55f);
        string last = null;
        float fill = 0f;
        // Text and fill are sampled before each frame, so when the loop exits they still hold what
        // the last Boot frame showed, just before the switch to Main.
        while (EngineHost.ActiveScene == "Boot" && Time.time < 5f)
        {
            last = text.text;
            fill = bar.fillAmount;
            EngineHost.Frame();
        }
        Assert.Equal("100%", last);
        Assert.Equal(1f, fill);
        Assert.Equal("Main", EngineHost.ActiveScene);
        Assert.InRange(Time.time, 2f, 2.1f);
    }

    [Fact]
    public void On_Android_with_an_obb_the_data_set_is_copied_to_persistent_storage_before_Main_opens()
    {
        EngineHost.Platform = RuntimePlatform.Android;
        EngineHost.DataPathOverride = "/data/app/main.1.station.obb";
        EngineHost.LoadScene("Boot");
        // At 2.5 s both files are already in place yet Boot is still showing, and Main opens no
        // earlier than 3 s, so the copy holds the scene change back past the bar's 2 s.
        EngineHost.Advance(2.5f);
        Assert.True(File.Exists(DataSet(Application.persistentDataPath, ".dat")));
        Assert.True(File.Exists(DataSet(Application.persistentDataPath, ".xml")));
        Assert.Equal("Boot", EngineHost.ActiveScene);
        WaitForMain();
        Assert.True(Time.time >= 3f);
    }

    [Fact]
    public void The_obb_copy_keeps_files_already_copied_and_reports_a_missing_one_yet_still_opens_Main()
    {
        EngineHost.Platform = RuntimePlatform.Android;
        EngineHost.DataPathOverride = "/data/app/main.1.station.obb";
        Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Vuforia"));
        // A .dat already in persistent storage holding "old" must come through unchanged, so an
        // existing file is kept rather than overwritten.
        File.WriteAllText(DataSet(Application.persistentDataPath, ".dat"), "old");
        EngineHost.LoadScene("Boot");
        // The source .xml is deleted after LoadScene but before any frame runs, so the copy finds
        // it missing and must report the failure and still move on to Main.
        File.Delete(DataSet(Application.streamingAssetsPath, ".xml"));
        WaitForMain();
        Assert.Equal("old", File.ReadAllText(DataSet(Application.persistentDataPath, ".dat")));
        Assert.False(File.Exists(DataSet(Application.persistentDataPath, ".xml")));
        Assert.Contains(reports, r => r.StartsWith("Error unpacking:") && r.Contains("Chiayi_Trainstation.xml"));
    }

    [Fact]
    public void On_Android_without_an_obb_Main_opens_once_the_bar_is_full()
    {
        // No data path override is set here, so there is no obb: the boot keeps the desktop timing
        // and copies nothing.
        EngineHost.Platform = RuntimePlatform.Android;
        EngineHost.LoadScene("Boot");
        WaitForMain();
        Assert.InRange(Time.time, 2f, 2.1f);
        Assert.False(File.Exists(DataSet(Application.persistentDataPath, ".dat")));
    }

    // ---- job 2 ----

    [Fact]
    public void Start_menu_shows_the_version_opens_and_closes_about_and_passes_the_menu_choice()
    {
        EngineHost.LoadScene("Main");
        Assert.Equal("1.0", Get<Text>("Version").text);
        CanvasGroup about = Get<CanvasGroup>("About");

        // While the panel fades in it does not block raycasts; blocking only turns on once the 0.5
        // s fade has ended at alpha 1 and unit scale.
        Host.Execute("call MainUI Aboutshow true");
        Assert.False(about.blocksRaycasts);
        Host.Execute("wait 0.5");
        Assert.Equal(1f, about.alpha);
        Near(Vector3.one, about.transform.localScale);
        Assert.True(about.blocksRaycasts);

        // Closing drops raycast blocking at once, before the fade-out, so a panel that is
        // shrinking never catches clicks.
        Host.Execute("call MainUI Aboutshow false");
        Assert.False(about.blocksRaycasts);
        Host.Execute("wait 0.5");
        Assert.Equal(0f, about.alpha);
        Near(Vector3.zero, about.transform.localScale);
        Assert.False(about.blocksRaycasts);

        // The chosen number is written to the Menu animator's integer "show", which moves it to
        // the state Show2.
        Host.Execute("call MainUI StartClick 2");
        Host.Execute("wait 0.1");
        Assert.Equal(2, Get<Animator>("Menu").GetInteger("show"));
        Assert.Contains("state=Show2 show=2", Host.Execute("show Menu"));
    }

    // ---- job 3 ----

    [Fact]
    public void Scene_change_opens_Main_directly_and_other_scenes_through_Loading_counting_to_100()
    {
        EngineHost.LoadScene("Main");
        // Clearing reports first leaves only the LoadScene line, showing that Main is opened
        // directly with no Loading scene in between.
        reports.Clear();
        Host.Execute("call SceneChange GotoNextScene Main");
        EngineHost.Frame();
        Assert.Equal(new[] { "LoadScene Main" }, reports);

        Host.Execute("call SceneChange GotoNextScene Tweens");
        EngineHost.Frame();
        Assert.Equal("Loading", EngineHost.ActiveScene);
        Image bar = Get<Image>("Bar");
        Text text = Get<Text>("LoadText");
        List<string> shown = new List<string>();
        while (EngineHost.ActiveScene == "Loading" && Time.time < 10f)
        {
            shown.Add(text.text);
            EngineHost.Frame();
        }
        // Empty texts are dropped and repeats collapsed; what remains must read exactly 1% to 100%
        // in order, so the counter never skips a step or goes back.
        Assert.Equal(Enumerable.Range(1, 100).Select(i => i + "%"), shown.Where(s => s != "").Distinct());
        Assert.Equal("100%", shown.Last());
        Assert.Equal(1f, bar.fillAmount);
        Assert.Equal("Tweens", EngineHost.ActiveScene);
    }

    // ---- job 13: Soundplay.play ----

    [Fact]
    public void Soundplay_play_stops_the_clip_and_plays_the_chosen_one()
    {
        EngineHost.LoadScene("Main");
        AudioSource audio = Get<AudioSource>("Sound");
        // Index 0 selects the Click clip and index 1 the Open clip; the second call replaces the
        // clip on the one source and leaves it playing.
        Host.Execute("call Sound play 0");
        Assert.Equal("Click", audio.clip.name);
        Host.Execute("call Sound play 1");
        Assert.Equal("Open", audio.clip.name);
        Assert.True(audio.isPlaying);
        Assert.Contains("clip=Open volume=1 playing=True", Host.Execute("show Sound"));
    }

    // ---- job 14 ----

    [Fact]
    public void DOTween_demos_move_their_targets()
    {
        EngineHost.LoadScene("Tweens");
        Transform a = Go("CubeA").transform, b = Go("CubeB").transform, cube = Go("Cube").transform;
        // Checked at 0.5, 1, 2 and 4 s of engine time; for example CubeA passes (-4.5, 1.5, 0) at
        // 0.5 s on its way to (-5, 2, 0) at 1 s.
        EngineHost.Advance(0.5f);
        Near(new Vector3(-4.5f, 1.5f, 0f), a.position);
        Near(new Vector3(1.5f, 1.5f, 0f), b.position);
        EngineHost.Advance(0.5f);
        Near(new Vector3(-5f, 2f, 0f), a.position);
        Near(new Vector3(3f, 2f, 0f), cube.position);
        // The Cube's y rotation is checked to one decimal place, its scale below to three.
        Assert.Equal(135f, cube.eulerAngles.y, 1);
        EngineHost.Advance(1f);
        Near(new Vector3(-3f, 0f, 0f), a.position);
        Near(new Vector3(3f, 0f, 0f), b.position);
        Near(new Vector3(4f, 2f, 0f), cube.position);
        Assert.Equal(0.2f, cube.localScale.y, 3);
        EngineHost.Advance(2f);
        // By 4 s the Cube has returned to the origin at unit scale.
        Near(Vector3.zero, cube.position);
        Near(Vector3.one, cube.localScale);
    }
}
