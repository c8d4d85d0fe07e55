using System;
using UnityEngine.Events;

namespace BelteMex.Network
{
    /// <summary>
    /// A progress event: the value runs from 0 to 1
    /// </summary>
    [Serializable]
    public class FloatUnityEvent : UnityEvent<float> { }
}
