// Stand-in for the Unity engine (UnityEngine.CoreModule): objects, components, messages, time and math.
// The engine's frame loop is the host's: it sets Time and sends "Update" to the objects each frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    private bool m_destroyed;

    public string name { get; set; }

    /// <summary>False for null and for destroyed objects.</summary>
    public static implicit operator bool(Object obj) => obj is not null && !obj.m_destroyed;

    /// <summary>Destroys the object; a GameObject's components get OnDestroy first.</summary>
    public static void Destroy(Object obj)
    {
        if (obj is GameObject go)
        {
            go.SendMessage("OnDestroy");
            foreach (var component in go.m_components) component.m_destroyed = true;
        }
        obj.m_destroyed = true;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class MonoBehaviour : Component
{
}

public class Transform
{
    public Vector3 position;
}

public sealed class GameObject : Object
{
    internal readonly List<Component> m_components = new();

    public GameObject(string name) => this.name = name;

    public Transform transform { get; } = new();

    /// <summary>Creates the component and calls its Awake at once.</summary>
    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this, name = name };
        m_components.Add(component);
        Call(component, "Awake");
        return component;
    }

    public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

    /// <summary>Calls the method of that name, public or not, on each component that has one.</summary>
    public void SendMessage(string methodName)
    {
        foreach (var component in m_components.ToArray()) Call(component, methodName);
    }

    private static void Call(Component component, string methodName) => component.GetType()
        .GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
        ?.Invoke(component, null);
}

public class Sprite : Object
{
}

public struct Vector3
{
    public float x, y, z;
}

public struct Quaternion
{
    public static Quaternion identity => default;
}

/// <summary>Seconds since start and of the current frame; the host's frame loop advances them.</summary>
public static class Time
{
    public static float time { get; set; }
    public static float deltaTime { get; set; }
}

public static class Mathf
{
    public static float Max(float a, float b) => Math.Max(a, b);
    public static int Max(int a, int b) => Math.Max(a, b);
    public static float Min(float a, float b) => Math.Min(a, b);
    public static int Clamp(int value, int min, int max) => Math.Min(Math.Max(value, min), max);
    public static float Clamp01(float value) => Math.Min(Math.Max(value, 0f), 1f);
    public static float Pow(float f, float p) => (float)Math.Pow(f, p);
    public static int FloorToInt(float f) => (int)Math.Floor(f);
    public static int CeilToInt(float f) => (int)Math.Ceiling(f);
}
