// Stand-in for Unity's UnityEngine engine (not the real engine): UnityEngine.UI controls, UnityEngine.Events and
// UnityEngine.EventSystems.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
	}

	public class Image : Graphic
	{
		float m_FillAmount = 1f;
		public Sprite sprite;
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
	}

	public class Text : Graphic
	{
		readonly TextGenerator m_Generator = new TextGenerator();
		public string text = "";
		public int fontSize = 14;
		public TextGenerator cachedTextGenerator { get { return m_Generator; } }
		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			// Only the font size and extents are filled in here, whereas Unity's Text also copies
			// its font, alignment, colour, line spacing and other settings into the result.
			return new TextGenerationSettings { fontSize = fontSize, generationExtents = extents };
		}
	}

	public class InputField : MonoBehaviour
	{
		/// <summary>
		/// A plain field: setting text here raises no onValueChanged and runs no validation, unlike
		/// the text setter of Unity's InputField.
		/// </summary>
		public string text = "";
	}

	public class Slider : MonoBehaviour
	{
		float m_Value;
		/// <summary>
		/// This stub clamps to 0..1 with no minValue, maxValue or wholeNumbers, and raises no
		/// onValueChanged. Unity's Slider clamps to its own range, which defaults to 0..1.
		/// </summary>
		public float value { get { return m_Value; } set { m_Value = Mathf.Clamp01(value); } }
	}

	public class Scrollbar : MonoBehaviour
	{
		float m_Value;
		public float value { get { return m_Value; } set { m_Value = Mathf.Clamp01(value); } }
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	// Listeners are what the inspector would wire; the host adds them with AddListener.
	[Serializable]
	public abstract class UnityEventBase
	{
		internal readonly List<Delegate> listeners = new List<Delegate>();
		public void RemoveAllListeners() { listeners.Clear(); }
		internal Delegate[] Snapshot() { return listeners.ToArray(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveListener(UnityAction call) { listeners.Remove(call); }
		public void Invoke() { foreach (Delegate d in Snapshot()) ((UnityAction)d)(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
		public void Invoke(T0 arg0) { foreach (Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0); }
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { listeners.Remove(call); }
		public void Invoke(T0 arg0, T1 arg1) { foreach (Delegate d in Snapshot()) ((UnityAction<T0, T1>)d)(arg0, arg1); }
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0, T1, T2> call) { listeners.Remove(call); }
		public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (Delegate d in Snapshot()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2); }
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2, T3> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { listeners.Remove(call); }
		public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) { foreach (Delegate d in Snapshot()) ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3); }
	}
}

namespace UnityEngine.EventSystems
{
	// There is one event system; whether the pointer is over UI is set by the host (EngineHost.PointerOverUI).
	public class EventSystem
	{
		static readonly EventSystem instance = new EventSystem();
		public static EventSystem current { get { return instance; } }
		/// <summary>
		/// Reads the host's flag instead of raycasting the UI under the pointer, and ignores the
		/// pointer id. current is never null here, unlike Unity when no EventSystem exists.
		/// </summary>
		public bool IsPointerOverGameObject() { return EngineHost.PointerOverUI; }
		public bool IsPointerOverGameObject(int pointerId) { return EngineHost.PointerOverUI; }
	}

	public class BaseEventData
	{
	}
}
