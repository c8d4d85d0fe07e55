using System;
using System.Collections.Generic;
using UnityEngine;

// What the scene tests share: the host's scenes registered in a fresh world, the lines the stand-ins
// report, and the lookups and fingers a test drives a scene with.
public abstract class SceneTest : IDisposable
{
    protected readonly List<string> reports = new List<string>();

    protected SceneTest()
    {
        Scenes.Register();
        EngineHost.Reset();
        EngineHost.Reported += reports.Add;
    }

    public virtual void Dispose() { EngineHost.Reported -= reports.Add; }

    protected static GameObject Go(string name) { return EngineHost.Find(name); }
    protected static T Get<T>(string name) where T : Component { return Go(name).GetComponent<T>(); }

    protected static Touch Finger(int id, TouchPhase phase, float x, float y, float dx = 0, float dy = 0)
    {
        return new Touch { fingerId = id, phase = phase, position = new Vector2(x, y), deltaPosition = new Vector2(dx, dy) };
    }
}
