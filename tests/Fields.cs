// Sets the serialized fields that data files would set, for rule tests that build their objects in code.
using System.Reflection;
using UnityEngine;

public static class Fields
{
    /// <summary>
    /// Fields come as name, value pairs looked up on T itself; an unknown name or a missing value
    /// throws.
    /// </summary>
    public static T Set<T>(T target, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2)
            typeof(T).GetField((string)fields[i], BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, fields[i + 1]);
        return target;
    }

    public static T Make<T>(string name, params object[] fields) where T : ScriptableObject
    {
        T asset = Set(ScriptableObject.CreateInstance<T>(), fields);
        asset.name = name;
        return asset;
    }
}
