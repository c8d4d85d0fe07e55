/*
 * Argument value types. Integer starts at 0 with no Empty entry, so each shared name is one lower
 * than in DataType, for example Vector4 is 8 here and 9 there.
 */
using System;
using BelteMex.PropertyDrawerLib;
using UnityEngine;

namespace BelteMex.PropertyDrawerLib
{
    public enum ArgType : int
    {
        Integer = 0,
        String = 1,
        Boolean = 2,
        Float = 3,
        Vector2 = 4,
        Vector3 = 5,
        Object = 6,
        Color = 7,
        Vector4 = 8,
    }
}
