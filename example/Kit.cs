// What the scene builders share: objects made as a scene file would hold them.
using System;
using UnityEngine;

public static class Kit
{
	// A GameObject under parent (local pose kept as given), with the components in that order.
	public static GameObject Obj(string name, Transform parent = null, params Type[] components)
	{
		GameObject go = new GameObject(name, components);
		if (parent != null)
			go.transform.SetParent(parent, false);
		return go;
	}

	// A UI object: its transform is a RectTransform.
	public static GameObject UI(string name, Transform parent, params Type[] components)
	{
		GameObject go = Obj(name, parent, components);
		go.AddComponent<RectTransform>();
		return go;
	}

	public static T Add<T>(string name, Transform parent = null) where T : Component
	{
		return Obj(name, parent).AddComponent<T>();
	}

	// A clear cover over the UI that lets touches through.
	public static CanvasGroup Cover(Transform canvas)
	{
		CanvasGroup cover = UI("Cover", canvas, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
		cover.alpha = 0;
		cover.blocksRaycasts = false;
		return cover;
	}

	// The animator's graph: state on while the bool is set (the controller's default), state off otherwise.
	public static Animator BoolStates(Animator animator, string parameter, string on, string off)
	{
		animator.AddState(on);
		animator.AddState(off);
		animator.AddTransition(on, off, a => !a.GetBool(parameter));
		animator.AddTransition(off, on, a => a.GetBool(parameter));
		animator.SetBool(parameter, true);
		return animator;
	}
}
