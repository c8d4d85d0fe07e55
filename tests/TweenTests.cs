/*
 * Checks a tween library that runs timed value updates on a MonoBehaviour host while EngineHost
 * advances simulated time. Every update callback is recorded as a value and RunState pair in
 * calls, so tests can assert the exact sequence of Start, Running and End reports. The tests cover
 * delays and start and final actions, looping and ping-pong, chained links started from their
 * head, TweenProcess item lists, the extension builders for transforms, UI, properties and curves,
 * and each easing function. Each test gets a reset engine and a fresh host, because xUnit builds a
 * new instance per test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelteMex.Tween;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TweenTests
{
    /// <summary>
    /// An empty component whose only role is to give the tweens a GameObject to run on.
    /// </summary>
    public class TweenHost : MonoBehaviour { }
    /// <summary>
    /// PropertyTo sets Value on this object through the property's name.
    /// </summary>
    public class Box { public float Value { get; set; } }

    readonly TweenHost host;
    /// <summary>
    /// Filled by Record in call order and read back through Values or directly.
    /// </summary>
    readonly List<(float v, RunState s)> calls = new List<(float v, RunState s)>();

    public TweenTests()
    {
        // The reset clears scenes and time left by earlier tests, so each Advance here starts from
        // zero.
        EngineHost.Reset();
        host = new GameObject("host").AddComponent<TweenHost>();
    }

    /// <summary>
    /// Has the update callback's shape. The tweened object is ignored and only the value and state
    /// are kept.
    /// </summary>
    void Record(object o, float v, RunState s) { calls.Add((v, s)); }
    float[] Values(RunState s) { return calls.Where(c => c.s == s).Select(c => c.v).ToArray(); }

    [Fact]
    public void TweenParameter_waits_its_delay_then_runs_start_to_end_and_calls_final_once()
    {
        int starts = 0, finals = 0;
        // Runs from 2 to 4 over 0.5 s after a 0.5 s delay, so it ends at 1.0 s of simulated time.
        var tp = TweenParameter.NewTween(host, "t", 0.5f, Record, TweenFunctionType.easeInOutSine, 0.5f, start: 2f, end: 4f,
            startAct: o => starts++, finalAct: o => finals++).RunTween();
        // The start action runs inside RunTween, before the delay has passed.
        Assert.Equal(1, starts);
        // At 0.45 s the tween is still in its delay: nothing has been reported, yet it counts as
        // playing.
        EngineHost.Advance(0.45f);
        Assert.Empty(calls);
        Assert.True(tp.IsPlaying);
        // By 1.1 s it has ended. The first report is the Start at 2, the last is the End at 4, and
        // every report between is Running strictly inside that range.
        EngineHost.Advance(0.65f);
        Assert.Equal((2f, RunState.Start), calls.First());
        Assert.Equal((4f, RunState.End), calls.Last());
        Assert.All(calls.Skip(1).Take(calls.Count - 2), c => Assert.True(c.s == RunState.Running && c.v > 2f && c.v < 4f));
        Assert.Equal(1, finals);
        Assert.False(tp.IsPlaying);

        // StartAfterDelay moves the start action behind the delay.
        var late = TweenParameter.NewTween(host, time: 0.1f, update: Record, delay: 0.3f, startAct: o => starts++);
        late.StartAfterDelay = true;
        late.StartTween();
        // At 0.2 s the 0.3 s delay is not yet over, so the start action has not run. By 0.4 s it
        // has.
        EngineHost.Advance(0.2f);
        Assert.Equal(1, starts);
        EngineHost.Advance(0.2f);
        Assert.Equal(2, starts);
    }

    [Fact]
    public void Loops_repeat_their_count_ping_pong_swaps_ends_and_stop_skips_final()
    {
        int finals = 0;
        // Each 0.1 s pass swaps its ends. Three passes start at 0, 1, 0 and end at 1, 0, 1, and
        // the final action runs once, after the last pass.
        TweenParameter.NewTween(host, time: 0.1f, update: Record, loop: LoopType.PingPong, loopCount: 3, finalAct: o => finals++).RunTween();
        EngineHost.Advance(1f);
        Assert.Equal(new[] { 0f, 1f, 0f }, Values(RunState.Start));
        Assert.Equal(new[] { 1f, 0f, 1f }, Values(RunState.End));
        Assert.Equal(1, finals);

        calls.Clear();
        // Without a count, Loop keeps restarting from 0 to 1, with at least eight ends in a second
        // and every end at 1.
        var endless = TweenParameter.NewTween(host, time: 0.1f, update: Record, loop: LoopType.Loop, finalAct: o => finals++).RunTween();
        EngineHost.Advance(1f);
        Assert.True(Values(RunState.End).Length >= 8);
        Assert.All(Values(RunState.End), v => Assert.Equal(1f, v));
        // After the stop no more updates arrive, and the final action is not run: finals stays at
        // the 1 from the ping-pong tween.
        endless.StopTween();
        int n = calls.Count;
        EngineHost.Advance(0.5f);
        Assert.Equal(n, calls.Count);
        Assert.Equal(1, finals);
        Assert.False(endless.IsPlaying);
    }

    [Fact]
    public void Chained_tweens_run_in_turn_from_the_head_and_stop_at_the_running_link()
    {
        float a = -1f, b = -1f;
        // Called on the host, ValueFromTo starts a chain. Called on a tween, it appends the next
        // link.
        var first = host.ValueFromTo(0.2f, 0f, v => a = v, 1f);
        var second = first.ValueFromTo(0.2f, 5f, v => b = v, 10f);
        // Running any link starts the chain from its head and returns that head.
        Assert.Same(first, second.RunTween());
        // At 0.1 s the first link is mid-way and the second has not reported yet.
        EngineHost.Advance(0.1f);
        Assert.InRange(a, 0.01f, 0.99f);
        Assert.Equal(-1f, b);
        // At 0.3 s the first link has ended at 1 and the second is mid-way between 5 and 10.
        EngineHost.Advance(0.2f);
        Assert.Equal(1f, a);
        Assert.InRange(b, 5.01f, 9.99f);
        // Stopping the link that is currently running halts the chain and freezes its last value.
        second.StopTween();
        float held = b;
        EngineHost.Advance(0.3f);
        Assert.Equal(held, b);
        Assert.False(first.IsPlaying || second.IsPlaying);

        // A restart runs from the head again, and a stop reaches the running head.
        first.RunTween();
        EngineHost.Advance(0.1f);
        // Stopping the head while it runs halts it the same way.
        first.StopTween();
        held = a;
        EngineHost.Advance(0.3f);
        Assert.Equal(held, a);
        Assert.False(first.IsPlaying);
    }

    [Fact]
    public void Steps_without_an_update_wait_their_time_then_go_on()
    {
        int finals = 0;
        float b = -1f;
        // An empty tween only waits its 0.3 s. The link appended to it runs afterwards.
        var timer = host.NewEmptyTween(0.3f).OnFinal(() => finals++);
        timer.ValueFromTo(0.1f, 0f, v => b = v, 1f);
        timer.StartTween();
        EngineHost.Advance(0.2f);
        Assert.Equal(0, finals);
        // By 0.6 s both the 0.3 s wait and the 0.1 s link have passed, the final action has run
        // once and b has reached 1.
        EngineHost.Advance(0.4f);
        Assert.Equal(1, finals);
        Assert.Equal(1f, b);
        Assert.False(timer.IsPlaying);

        var p = new TweenProcess { FinalAction = o => finals++ };
        // An item without an UpdateAction acts as a 0.3 s wait before the next item.
        p.Processes.Add(new TweenProcess.TweenItem { Time = 0.3f });
        p.Processes.Add(new TweenProcess.TweenItem { Time = 0.1f, UpdateAction = Record });
        p.StartTween(host);
        EngineHost.Advance(0.2f);
        Assert.Empty(calls);
        EngineHost.Advance(0.4f);
        Assert.Equal(new[] { 1f }, Values(RunState.End));
        // The count is 2 because this process's final action adds to the one from the timer above.
        Assert.Equal(2, finals);
        Assert.False(p.IsPlaying);
    }

    [Fact]
    public void TweenProcess_plays_its_items_in_turn_then_calls_final()
    {
        int finals = 0;
        var p = new TweenProcess { FinalAction = o => finals++ };
        p.Processes.Add(new TweenProcess.TweenItem { Time = 0.2f, UpdateAction = Record });
        // This item waits 0.3 s after the first ends, then runs from 3 to 6 over 0.2 s, so the
        // process ends at 0.7 s.
        p.Processes.Add(new TweenProcess.TweenItem { Time = 0.2f, Start = 3f, End = 6f, Delay = 0.3f, TweenType = TweenFunctionType.easeOutQuad, UpdateAction = Record });
        p.StartTween(host);
        // At 0.4 s the first item has ended at its default end of 1, and the second is still in
        // its delay.
        EngineHost.Advance(0.4f);
        Assert.Equal(new[] { 1f }, Values(RunState.End));
        Assert.True(p.IsPlaying);
        EngineHost.Advance(0.5f);
        Assert.Equal(new[] { 0f, 3f }, Values(RunState.Start));
        Assert.Equal(new[] { 1f, 6f }, Values(RunState.End));
        Assert.Equal(1, finals);
        Assert.False(p.IsPlaying);
    }

    [Fact]
    public void Extension_builders_tween_transform_ui_property_and_curve_values()
    {
        var t = new GameObject("t").transform;
        t.position = new Vector3(1f, 2f, 3f);
        var group = new GameObject("g").AddComponent<CanvasGroup>();
        var image = new GameObject("i").AddComponent<Image>();
        var box = new Box();
        float curved = 0f;
        var curve = new CurveTween { Curves = new[] { AnimationCurve.Linear(0f, 0f, 1f, 2f) } };
        // V3Flag.X limits the move to x, so (1, 2, 3) goes to (5, 2, 3).
        host.MoveTo(t, 0.2f, new Vector3(5f, 5f, 5f), false, V3Flag.X).StartTween();
        t.rotation = Quaternion.Euler(30f, 0f, 0f);
        // Limited to y, the rotation keeps its 30 degrees about x and turns to 90 about y.
        host.RotateTo(t, 0.2f, new Vector3(0f, 90f, 0f), false, V3Flag.Y).StartTween();
        host.ScaleTo(t, 0.2f, new Vector3(2f, 2f, 2f)).StartTween();
        host.AlphaTo(group, 0.2f, 0f).StartTween();
        host.ColorTo(image, 0.2f, Color.red).StartTween();
        host.PropertyTo(box, 0.2f, "Value", 7f).StartTween();
        host.CurveTo(curve, 0.2f, () => 1f, v => curved = (float)v, 3f, 1).StartTween();
        // 0.3 s is past every builder's 0.2 s, so all have reached their targets.
        EngineHost.Advance(0.3f);
        Assert.Equal(new Vector3(5f, 2f, 3f), t.position);
        Assert.True(t.rotation == Quaternion.Euler(30f, 90f, 0f));
        Assert.Equal(new Vector3(2f, 2f, 2f), t.localScale);
        Assert.Equal(0f, group.alpha);
        Assert.Equal(Color.red, image.color);
        Assert.Equal(7f, box.Value);
        Assert.Equal(5f, curved);
    }

    [Fact]
    public void Every_easing_runs_from_start_to_end_and_custom_has_no_equation()
    {
        foreach (TweenFunctionType type in Enum.GetValues(typeof(TweenFunctionType)))
        {
            var f = TweenFunction.GetEasingFunction(type);
            if (type == TweenFunctionType.custom)
            {
                Assert.Null(f);
                // custom has no easing function, and Ease falls back to a straight line: 2 + (5 -
                // 2) × 0.3 = 2.9.
                Assert.Equal(2.9f, TweenParameter.Ease(type, 0.3f, 2f, 5f), 4);
                continue;
            }
            // Each easing returns the start at t = 0 and the end at t = 1, to two decimals, and
            // Ease gives the same value as the function itself.
            Assert.Equal(2f, f(2f, 5f, 0f), 2);
            Assert.Equal(5f, f(2f, 5f, 1f), 2);
            Assert.Equal(f(2f, 5f, 0.3f), TweenParameter.Ease(type, 0.3f, 2f, 5f));
        }
        // The back easings overshoot their range: easeOutBack goes above 1 at t = 0.7 and
        // easeInBack below 0 at t = 0.3.
        Assert.True(TweenFunction.easeOutBack(0f, 1f, 0.7f) > 1f);
        Assert.True(TweenFunction.easeInBack(0f, 1f, 0.3f) < 0f);
        Assert.Equal(0.5f, TweenFunction.easeInOutCubic(0f, 1f, 0.5f), 4);
    }

    [Fact]
    public void CreateTween_waits_to_be_started_StartTween_runs_at_once()
    {
        // Built this way, the tween stays idle: after 0.1 s it neither plays nor reports.
        var idle = host.CreateTween(1f, Record, TweenFunctionType.linear, null, 0f, LoopType.None, 0f, 1f, false);
        EngineHost.Advance(0.1f);
        Assert.False(idle.IsPlaying);
        Assert.Empty(calls);
        // The Start report at 0 is made in the same call, before any frame.
        var running = TweenParameterExtension.StartTween(host, 1f, Record, TweenFunctionType.easeOutBack);
        Assert.True(running.IsPlaying);
        Assert.Equal(new[] { (0f, RunState.Start) }, calls);
    }

    [Fact]
    public void Run_yields_before_ending_even_at_zero_time_and_follows_its_timing_settings()
    {
        int finals = 0;
        var zero = host.CreateTween(0f, Record);
        // The Start is reported during StartTween. The End waits for a frame even at zero time, so
        // a final action set after starting still runs.
        zero.StartTween();
        zero.FinalAction = o => finals++;
        EngineHost.Frame();
        Assert.Equal(new[] { (0f, RunState.Start), (1f, RunState.End) }, calls);
        Assert.Equal(1, finals);

        // Steps every 0.25 s at double speed: half way, then the end.
        calls.Clear();
        // A 1 s tween at double speed lasts 0.5 s of real time. Reporting every 0.25 s gives one
        // Running report at 0.25 × 2 = 0.5, then the End.
        TweenParameter.NewTween(host, time: 1f, update: Record, timeScale: 2f, waitTimeUpdate: true, waitTime: 0.25f).RunTween();
        EngineHost.Advance(0.6f);
        Assert.Equal(new[] { (0f, RunState.Start), (0.5f, RunState.Running), (1f, RunState.End) }, calls);

        // Fixed steps of 0.02 s through a custom ease.
        calls.Clear();
        var custom = TweenParameter.NewTween(host, time: 0.1f, update: Record, ease: TweenFunctionType.custom, fixedUpdate: true);
        custom.CustomTweenFunction = (s, e, v) => s + (e - s) * v * v;
        custom.RunTween();
        EngineHost.Advance(0.2f);
        // The first fixed step is 0.02 s of 0.1 s, a progress of 0.2. The custom ease squares that
        // to 0.04.
        Assert.Equal(0.04f, calls[1].v, 3);
        Assert.Equal((1f, RunState.End), calls.Last());
    }
}
