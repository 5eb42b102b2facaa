/*
 * Keeps, for each plugin interface T, a map from module name to class, built by scanning the
 * loaded assemblies for non-abstract classes assignable to T that carry a ModuleAttribute with a
 * name. The map is built under a lock and swapped in whole, and GetInstance builds it on first
 * use, then creates a new instance by the parameterless constructor on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace jp.co.belnoria.ws
{
    public static class PluginManager<T> where T : class
    {
        /// <summary>
        /// Null until the first scan; shared by all callers for one T.
        /// </summary>
        private static Dictionary<string, Type> _plugins;
        private static readonly object locker = new object();

        // the classes with [Module] that are T, in the loaded assemblies
        public static void FindPlugins(bool reload)
        {
            lock (locker)
            {
                if (_plugins != null && !reload)
                    return;
                var plugins = new Dictionary<string, Type>();
                // Only assemblies already loaded are scanned; one loaded later is seen only after
                // FindPlugins(true).
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    // An assembly whose types cannot be loaded is skipped whole.
                    try { types = asm.GetTypes(); }
                    catch (Exception) { continue; }
                    foreach (Type t in types.Where(n => !n.IsAbstract && typeof(T).IsAssignableFrom(n)))
                    {
                        var module = (ModuleAttribute)Attribute.GetCustomAttribute(t, typeof(ModuleAttribute));
                        // When two classes share a name, the one found later replaces the earlier.
                        if (module != null && module.Name != null)
                            plugins[module.Name] = t;
                    }
                }
                _plugins = plugins;
            }
        }

        // name null: the one named "Default", else the only one
        public static T GetInstance(string name)
        {
            FindPlugins(false);
            Type t;
            // With name null and one plugin named X, X is returned; with two plugins and none
            // named Default, t stays null and null is returned, as for any unknown name.
            if (!_plugins.TryGetValue(name ?? "Default", out t) && name == null && _plugins.Count == 1)
                t = _plugins.Values.First();
            return t == null ? null : (T)Activator.CreateInstance(t);
        }
    }
}
