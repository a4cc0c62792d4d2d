using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// What Unity's scene loader does for the objects a test builds: each empty [SerializeField] (or public) component
// reference gets a child object holding that component, to the given depth; arrays and lists start empty.
public static class SceneBuilder
{
	public static void Fill(Component owner, int depth)
	{
		for (Type type = owner.GetType(); type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				Type fieldType = field.FieldType;
				if (field.GetValue(owner) != null || (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)) continue;
				if (fieldType == typeof(GameObject) && depth > 0)
				{
					field.SetValue(owner, Child(owner, field.Name, typeof(Transform), 0).gameObject);
				}
				else if (typeof(Component).IsAssignableFrom(fieldType) && !fieldType.IsAbstract && depth > 0)
				{
					field.SetValue(owner, Child(owner, field.Name, fieldType, depth - 1));
				}
				else if (fieldType.IsArray)
				{
					field.SetValue(owner, Array.CreateInstance(fieldType.GetElementType(), 0));
				}
				else if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
				{
					field.SetValue(owner, Activator.CreateInstance(fieldType));
				}
			}
		}
	}

	public static Component Child(Component parent, string name, Type type, int depth)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform);
		if (type == typeof(Transform)) return go.transform;
		Component c = go.AddComponent(type);
		if (c is tk2dUIItem) go.AddComponent<BoxCollider>();
		if (c is MonoBehaviour) Fill(c, depth);
		return c;
	}

	// A private field of the game's, read as a test needs it.
	public static T Field<T>(object target, string name)
	{
		return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
	}
}
