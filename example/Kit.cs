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
}
