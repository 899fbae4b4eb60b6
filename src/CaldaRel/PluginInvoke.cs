/*
 * Loads plugin assemblies from the plugins folder beside the resolved DLL path and calls their
 * public static methods by name. getMainClass finds a plugin's entry class and caches it per
 * plugin name, and Invoke uses that class to find and run a named method.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

namespace CaldaRel
{
    public class PluginInvoke
    {
        [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)]string lpFileName);

        /// <summary>
        /// Created lazily on the first successful lookup; only non-null types are stored, so a
        /// plugin that failed to resolve is searched again on every call.
        /// </summary>
        private static Dictionary<string, Type> lookupMainClass = null;

        public static Type getMainClass(string pluginName)
        {
            if (lookupMainClass != null && lookupMainClass.ContainsKey(pluginName))
                return lookupMainClass[pluginName];

            // First, load plugin assembly
            string plugin_dll_path = Path.Combine(SetupDllResolver.getDllPath(), "plugins", pluginName + ".dll");
            if (!File.Exists(plugin_dll_path))
                return null;

            Assembly pluginsAssembly = Assembly.LoadFrom(plugin_dll_path);
            if (pluginsAssembly == null)
                return null;

            // The type name repeats the plugin name, e.g. plugin "Foo" is looked up as type
            // "Foo.Foo" in plugins\Foo.dll.
            Type exportType = pluginsAssembly.GetType(pluginName + "." + pluginName);
            if (exportType == null)
                return null;

            // Try to fetch "entry point" class: something like ExportMenus or ImportMenus, AnimationComponent
            MethodInfo mainInvokeMethod = exportType.GetMethod("getMainClassType", BindingFlags.Static | BindingFlags.Public);
            // If the class has a public static getMainClassType, the Type it returns replaces the
            // class found above; if it returns null, nothing is cached and null is returned.
            if (mainInvokeMethod != null)
            {
                try
                {
                    exportType = (Type)mainInvokeMethod.Invoke(null, null);
                }
                catch
                {
                    // Invoke failed, use scripting entry point class
                }
            }

            if (exportType != null)
            {
                if (lookupMainClass == null)
                    lookupMainClass = new Dictionary<string, Type>();

                lookupMainClass[pluginName] = exportType;
            }

            return exportType;
        }

        public static object Invoke(string pluginName, string function, params object[] args)
        {
            Type pluginMainType = getMainClass(pluginName);
            if (pluginMainType == null)
                return null;

            // Only public static methods are found. Null comes back when the plugin, the method or
            // the method's own result is missing, so callers cannot tell these cases apart.
            MethodInfo execMethod = pluginMainType.GetMethod(function, BindingFlags.Static | BindingFlags.Public);
            if (execMethod == null)
                return null;

            return execMethod.Invoke(null, args);
        }
    }
}
