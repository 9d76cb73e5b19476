// Stand-in for UnityEngine.Resources: the project's Resources folder (copied beside the program; each file a TextAsset at its path without extension) and a registry of assets by path that the host or a test fills; a missing asset answers null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, List<Object>> s_Assets = new(StringComparer.OrdinalIgnoreCase);

        // The shipped files, read once: Unity serves a text file under a Resources folder as a TextAsset named after the file.
        static readonly Lazy<Dictionary<string, Object>> s_Shipped = new(() =>
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "Resources");
            var shipped = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
            if (!Directory.Exists(folder)) return shipped;
            foreach (var file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
                shipped[Normalize(Path.ChangeExtension(Path.GetRelativePath(folder, file), null))] =
                    new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
            return shipped;
        });

        static string Normalize(string path) => (path ?? "").Replace('\\', '/').Trim('/');

        /// <summary>Stand-in only: makes an asset loadable at a path (as under a Resources folder, without extension); it stands in for a shipped file at that path.</summary>
        public static void Register(string path, Object asset)
        {
            var key = Normalize(path);
            if (!s_Assets.TryGetValue(key, out var list)) s_Assets[key] = list = new List<Object>();
            list.Add(asset);
        }

        // Every path with its assets: the registered ones, then the shipped files at paths nothing registered.
        static IEnumerable<KeyValuePair<string, IEnumerable<Object>>> All =>
            s_Assets.Select(e => KeyValuePair.Create(e.Key, (IEnumerable<Object>)e.Value))
                .Concat(s_Shipped.Value.Where(e => !s_Assets.ContainsKey(e.Key)).Select(e => KeyValuePair.Create(e.Key, (IEnumerable<Object>)new[] { e.Value })));

        static IEnumerable<Object> At(string path) =>
            All.Where(e => string.Equals(e.Key, Normalize(path), StringComparison.OrdinalIgnoreCase)).SelectMany(e => e.Value);

        public static T Load<T>(string path) where T : Object => At(path).OfType<T>().FirstOrDefault();
        public static Object Load(string path) => At(path).FirstOrDefault();
        public static Object Load(string path, Type systemTypeInstance) => At(path).FirstOrDefault(systemTypeInstance.IsInstanceOfType);

        /// <summary>The assets at the path itself or anywhere under it as a folder.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var key = Normalize(path);
            return All.Where(e => key.Length == 0 || string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase)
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
