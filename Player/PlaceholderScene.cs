using System;
using System.Reflection;
using Melvezo;
using UnityEngine;

/// <summary>
/// The boot scene as blank placeholders, made from what the game's code declares: an object at the
/// path of every [SceneInjection] field, with that field's component, and the scene's single
/// components. Engine scenes are not rebuilt; nothing here draws.
/// </summary>
public static class PlaceholderScene
{
	public static void Build(Assembly game)
	{
		foreach (Type type in game.GetTypes())
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				var injection = field.GetCustomAttribute<SceneInjectionAttribute>(false);
				if (injection != null)
					Ensure(injection.path, field.FieldType);
			}
		}

		Ensure(new[] { "Repository" }, typeof(Repository));
	}

	/// <summary>
	/// The object at the path (made where missing), with a component of the type where it is one.
	/// </summary>
	public static GameObject Ensure(string[] path, Type componentType = null)
	{
		GameObject current = null;
		foreach (string name in path)
		{
			if (string.IsNullOrEmpty(name))
				continue;
			Transform found = current == null ? Find(name) : GameObjectEx.FindDescendant(current.transform, name, false);
			if (found == null)
			{
				found = new GameObject(name).transform;
				if (current != null)
					found.SetParent(current.transform, false);
			}
			current = found.gameObject;
		}

		if (current != null && componentType != null && typeof(Component).IsAssignableFrom(componentType)
			&& componentType != typeof(Transform) && !componentType.IsAbstract && current.GetComponent(componentType) == null)
		{
			current.AddComponent(componentType);
		}
		return current;
	}

	static Transform Find(string name)
	{
		GameObject found = GameObjectEx.Find(false, name);
		return found == null ? null : found.transform;
	}
}
