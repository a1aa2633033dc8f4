/*
 * Stand-in for Unity's MonoBehaviour: the engine keeps the added components and its frame loop,
 * RunFrame here, calls each one's Update.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public class MonoBehaviour
{
    private static readonly List<MonoBehaviour> Components = new();

    public MonoBehaviour(IntPtr pointer)
    {
    }

    public static IReadOnlyList<MonoBehaviour> Added => Components;

    /// <summary>One frame: each component's Update, as the engine calls it.</summary>
    public static void RunFrame()
    {
        foreach (MonoBehaviour component in Components.ToArray())
            component.GetType()
                .GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, null);
    }

    internal static T Add<T>() where T : MonoBehaviour
    {
        var component = (T)Activator.CreateInstance(typeof(T), IntPtr.Zero)!;
        Components.Add(component);
        return component;
    }
}
