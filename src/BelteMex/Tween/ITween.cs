/*
 * Enums exposed to Lua for tweens. V3Flag gives each axis its own bit, so X | Z is 5. RunState and
 * LoopType number their phases and repeat styles from 0.
 */
using UnityEngine;

using BelteMex;

namespace BelteMex.Tween
{
    [SLua.CustomLuaClass]
    public enum V3Flag : int
    {
        X = 1 << 0,
        Y = 1 << 1,
        Z = 1 << 2,
        XYZ = X | Y | Z,
        ALL = XYZ,
    }

    [SLua.CustomLuaClass]
    public enum RunState : int
    {
        Start = 0,
        Running,
        End,
    }

    [SLua.CustomLuaClass]
    public enum LoopType : int
    {
        None = 0,
        Loop,
        PingPong,
    }
}
