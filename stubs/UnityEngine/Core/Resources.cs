// Stand-in for UnityEngine.Resources: an in-memory registry of assets by path that the host or a test fills; a missing asset answers null.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, List<Object>> s_Assets = new(StringComparer.OrdinalIgnoreCase);

        static string Normalize(string path) => (path ?? "").Replace('\\', '/').Trim('/');

        /// <summary>Stand-in only: makes an asset loadable at a path (as under a Resources folder, without extension).</summary>
        public static void Register(string path, Object asset)
        {
            var key = Normalize(path);
            if (!s_Assets.TryGetValue(key, out var list)) s_Assets[key] = list = new List<Object>();
            list.Add(asset);
        }

        static IEnumerable<Object> At(string path) => s_Assets.TryGetValue(Normalize(path), out var list) ? list : Enumerable.Empty<Object>();

        public static T Load<T>(string path) where T : Object => At(path).OfType<T>().FirstOrDefault();
        public static Object Load(string path) => At(path).FirstOrDefault();
        public static Object Load(string path, Type systemTypeInstance) => At(path).FirstOrDefault(systemTypeInstance.IsInstanceOfType);

        /// <summary>The assets at the path itself or anywhere under it as a folder.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var key = Normalize(path);
            return s_Assets.Where(e => key.Length == 0 || string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase)
                                       || e.Key.StartsWith(key + "/", StringComparison.OrdinalIgnoreCase))
                           .SelectMany(e => e.Value).OfType<T>().ToArray();
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            var request = new ResourceRequest();
            AsyncOperation.Schedule(request, () => request.asset = Load<T>(path));
            return request;
        }

        internal static void Clear() => s_Assets.Clear();
    }
}
