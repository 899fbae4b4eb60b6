/*
 * Lets the program load assemblies that the runtime cannot find on its own, by searching a shared
 * list of folders for name.dll and then name.exe. SetupDllSearchPath adds a folder to that list
 * and attaches a handler to the AppDomain's AssemblyResolve event. In the default mode it also
 * sets FSUtils.applicationFolder. The default handler first reuses an assembly with the same
 * simple name that is already loaded. Otherwise it loads the file from its bytes and falls back to
 * LoadFrom, while the other handler calls LoadFrom directly.
 */
using FSUtilsNS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

public class SetupDllResolver
{
    /// <summary>
    /// Shared by both handlers and searched in insertion order, so the first folder that holds a
    /// match wins.
    /// </summary>
    public static List<string> dllPaths = new List<string>();

    /// <summary>
    /// Returns the first registered folder, or the folder of the executing assembly if none is
    /// registered, or "" if that lookup throws.
    /// </summary>
    public static string getDllPath()
    {
        if(dllPaths.Count() > 0)
            return dllPaths[0];
        try
        {
          return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }
        catch
        {
          return "";
        }
    }

    private static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
    {
        // Only the simple name is used, so version, culture and public key token in the request
        // are ignored.
        var dllName = new AssemblyName(args.Name).Name;

        var alreadyLoadedAssembly = AppDomain.CurrentDomain.GetAssemblies().Where(x => x.GetName().Name == dllName).FirstOrDefault();

        if (alreadyLoadedAssembly != null)
            return alreadyLoadedAssembly;

        foreach (var path in dllPaths)
        {
            var fileName = path + "\\" + dllName;
            string fileNameToUse = null;

            if (File.Exists(fileName + ".dll"))
                fileNameToUse = fileName + ".dll";

            if (fileNameToUse == null && File.Exists(fileName + ".exe"))
                fileNameToUse = fileName + ".exe";

            // A FileLoadException from loading the bytes is retried with LoadFrom on the same
            // path, and any other exception propagates out of the handler.
            if (fileNameToUse != null)
                try
                {
                    return System.Reflection.Assembly.Load(File.ReadAllBytes(fileNameToUse));
                }
                catch (FileLoadException)
                {
                    return System.Reflection.Assembly.LoadFrom(fileNameToUse);
                }
        }
        // Returning null tells the runtime this handler could not resolve the assembly.
        return null;
    }

    private static System.Reflection.Assembly CurrentDomain_AssemblyResolve_UsingLoadFrom(object sender, ResolveEventArgs args)
    {
        foreach (var path in dllPaths)
        {
            var fileName = path + "\\" + new AssemblyName(args.Name).Name;

            if (File.Exists(fileName + ".dll"))
                return System.Reflection.Assembly.LoadFrom(fileName + ".dll");

            if (File.Exists(fileName + ".exe"))
                return System.Reflection.Assembly.LoadFrom(fileName + ".exe");
        }
        return null;
    }

    public static void SetupDllSearchPath(string dllPath)
    {
      if (!dllPaths.Contains(dllPath))
        dllPaths.Add(dllPath);
      // Removing before adding keeps the handler attached at most once however often this is
      // called.
      AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
      AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
      SetupDllSearchPath_pass2(dllPath);
    }

    public static void SetupDllSearchPath(string dllPath, bool bUseAssemblyLoad)
    {
      // When false this takes the default path. When true it registers only the LoadFrom-based
      // handler and leaves FSUtils.applicationFolder unchanged.
      if (!bUseAssemblyLoad)
        SetupDllSearchPath(dllPath);
      else
      {
        if (!dllPaths.Contains(dllPath))
          dllPaths.Add(dllPath);
        AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve_UsingLoadFrom;
        AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve_UsingLoadFrom;
      }
    }
    private static void SetupDllSearchPath_pass2(string dllPath)
    {
      // quite strage: after we added the event handler, so we need to get the FSUtils Assembly.

      FSUtils.applicationFolder = dllPath;
    }

}
