// Stand-in for Unity: the one loader of serialized data (asset files, prefabs, scene files), copies of objects,
// and the serializer's defaults. PLACEHOLDER: being written.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Serializer
    {
        internal static void FillDefaults(object target)
        {
        }

        internal static object ParseValue(string text, Type type)
        {
            return Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original)
        {
            throw new NotImplementedException();
        }
    }

    internal static class AssetLoader
    {
        internal static IEnumerable<Object> LoadFolder(string path)
        {
            return new Object[0];
        }
    }

    internal static class SceneLoader
    {
        internal static void Load(string sceneName)
        {
        }
    }
}
