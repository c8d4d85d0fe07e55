/*
 * Delegate shapes for tweens: an update callback that receives the sender, a value and a RunState;
 * a pausable variant of it that returns a bool; and a function mapping start, end and value to a
 * float.
 */
using UnityEngine;

using BelteMex;

namespace BelteMex.Tween
{
    public delegate void OnUpdateDelegate(object sender, float value, RunState state);

    public delegate float TweenDelegate(float start, float end, float value);

    public delegate bool OnPausableUpdateDelegate(object sender, float value, RunState state);
}
