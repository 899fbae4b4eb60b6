/*
 * Finds extension types by name in assemblies already loaded into the current AppDomain and calls
 * their public static methods by reflection. Assembly lookups are cached in the static fields
 * vmviewer and VdcModuleVm after the first successful search. Extension types follow a naming
 * rule: "VidLibManaged." plus the object's runtime type name plus "Ext", so a Foo object maps to
 * VidLibManaged.FooExt. GetSet and Invoke show exceptions in a message box instead of throwing.
 * The VdcModuleVm helpers and InvokeFunction return null when the assembly, type or method is
 * missing.
 */
using System;
using System.Linq;
using System.Reflection;
using CaldaRel;
using FlexibleMessageBoxNS;
using System.Windows.Forms;

namespace CaldaRel
{
    public static class ManagedCppSync
    {
        public static Assembly vmviewer = null;
        public static Assembly VdcModuleVm = null;

        /// <summary>
        /// Searches only while iasm is null. If several loaded assemblies share the name, the last
        /// one enumerated is kept. The result is written back through the ref parameter, which is
        /// how callers fill the static cache fields.
        /// </summary>
        public static Assembly GetExtensionAssembly(string name, ref Assembly iasm)
        {
            if (iasm == null)
            {
                foreach (var asm in System.AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (asm.GetName().Name == name)
                        iasm = asm;
                }
            }
            return iasm;
        }

        public static void GetSet(object o2sync, bool bGet, int level=0)
        {
            try
            {
                if (vmviewer == null)
                {
                    foreach (var asm in System.AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (asm.GetName().Name == "vm-viewer")
                            vmviewer = asm;
                    }
                    // If vm-viewer is not loaded, nothing is cached, so the next call searches
                    // again.
                    if (vmviewer == null)
                        return;
                }

                if (o2sync == null)
                    return;

                // A missing Ext type or GetSet method makes the call do nothing.
                string objName = "VidLibManaged." + o2sync.GetType().Name + "Ext";
                Type t = vmviewer.GetType(objName);
                MethodInfo meth = null;
                if (t != null)
                    meth = t.GetMethod("GetSet", BindingFlags.Static | BindingFlags.Public);

                if (meth != null)
                {
                    // The Ext method may take (object, bool) or (object, bool, int level); its
                    // parameter count decides whether level is passed.
                    if (meth.GetParameters().Length == 3)
                        meth.Invoke(null, new object[] { o2sync, bGet, level });
                    else
                        meth.Invoke(null, new object[] { o2sync, bGet });
                }
            }
            catch (Exception e)
            {
                // The exception is shown as caught, so an error inside the called method appears
                // with the reflection wrapper's message.
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }


        // return false to disallow execution... like if user denied initializeFirst()... otherwise do NOT return false, either leave it undone or undome however many times, or just remove it from the undo stack...
        public static bool Invoke(string objType, object o2sync, string funcName, params object[] args)
        {
            try
            {
                if (vmviewer == null)
                {
                    foreach (var asm in System.AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (asm.GetName().Name == "vm-viewer")
                            vmviewer = asm;
                    }
                    if (vmviewer == null)
                        return false;
                }

                if (o2sync == null)
                    return false;

                string objName;
                // An empty objType uses the object's own runtime type name. A given objType
                // targets another Ext type: "Scene" gives VidLibManaged.SceneExt.
                if (String.IsNullOrEmpty(objType))
                    objName = "VidLibManaged." + o2sync.GetType().Name + "Ext";
                else
                    objName = "VidLibManaged." + objType + "Ext";

                Type t = vmviewer.GetType(objName);
                MethodInfo meth = null;
                if (t == null)
                    return false;

                meth = t.GetMethod(funcName, BindingFlags.Static | BindingFlags.Public);

                if (meth == null)
                    return false;

                // The object goes first, followed by the caller's arguments. For example,
                // Invoke(null, o, "Move", 1, 2) calls VidLibManaged.<type>Ext.Move(o, 1, 2).
                Object[] fargs = new object[args.Length + 1];
                fargs[0] = o2sync;
                for (int i = 0; i < args.Length; i++)
                {
                    fargs[i + 1] = args[i];
                }
                object ret = meth.Invoke(null, fargs);

                // Only a Boolean return value can change the result. A void method (null) or any
                // other return type counts as success.
                if (ret != null)
                {
                    if (ret.GetType() == typeof(Boolean))
                        return (Boolean)ret;
                }
                return true;
            }
            catch (Exception e)
            {
                // Reflection wraps an exception thrown inside the called method in a
                // TargetInvocationException, so the inner exception carries the method's own
                // message.
                if (e.InnerException != null)
                    e = e.InnerException;
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // Reached only after an exception, which therefore reports failure.
            return false;
        }

        /// <summary>
        /// Calls a public static method of CaldaRel.VdcProjectExt, passing the whole args array as
        /// its parameters. args[0] is given as the target, which reflection ignores for a static
        /// method.
        /// </summary>
        public static object VdcModuleVm_VdcProjectExt_call(string funcName, params object[] args)
        {
            GetExtensionAssembly("VdcModuleVm", ref VdcModuleVm);

            if (VdcModuleVm == null)
                return null;

            Type t = VdcModuleVm.GetType("CaldaRel.VdcProjectExt");
            MethodInfo meth = null;

            if (t == null)
                return null;

            meth = t.GetMethod(funcName, BindingFlags.Static | BindingFlags.Public);

            if (meth == null)
                return null;

            // args must hold at least one element, because args[0] is read here.
            return meth.Invoke(args[0], args);
        }

        public static object VdcModuleVm_StaticInvoke(string namespaceAndTypeName, string funcName, params object[] args)
        {
            GetExtensionAssembly("VdcModuleVm", ref VdcModuleVm);

            if (VdcModuleVm == null)
                return null;

            // namespaceAndTypeName must be the full type name, for example CaldaRel.VdcProjectExt.
            Type t = VdcModuleVm.GetType(namespaceAndTypeName);
            MethodInfo meth = null;

            if (t == null)
                return null;

            meth = t.GetMethod(funcName, BindingFlags.Static | BindingFlags.Public);

            if (meth == null)
                return null;

            return meth.Invoke(null, args);
        }

        public static object VdcModuleVm_call(string funcName, params object[] args)
        {
            GetExtensionAssembly("VdcModuleVm", ref VdcModuleVm);

            if (VdcModuleVm == null)
                return null;

            // args[0] must not be null; its runtime type name selects the Ext type, the same way
            // GetSet does against vm-viewer.
            string objName = "VidLibManaged." + args[0].GetType().Name + "Ext";
            Type t = VdcModuleVm.GetType(objName);
            MethodInfo meth = null;

            if (t == null)
                return null;

            meth = t.GetMethod(funcName, BindingFlags.Static | BindingFlags.Public);

            if (meth == null)
                return null;

            return meth.Invoke(args[0], args);
        }

        /// <summary>
        /// function has the form Assembly.Namespace.Type.Method: the first dot segment names the
        /// assembly, the last the method, and the rest the type.
        /// "VdcModuleVm.CaldaRel.VdcProjectExt.Save" calls CaldaRel.VdcProjectExt.Save. Returns
        /// null when nothing matches, the same as a method that returns null.
        /// </summary>
        public static object InvokeFunction(string function, params object[] args)
        {
            // Removing the first and last segments leaves the type name. For example, "A.N.T.M"
            // gives assembly A, type N.T and method M.
            var parts = function.Split(new char[] { '.' }).ToList();
            var asmname = parts[0];
            var meth = parts.Last();

            parts.RemoveAt(0);
            parts.RemoveAt(parts.Count - 1);

            string qual = String.Join(".", parts);

            // Each loaded assembly with the name is tried, and the first one whose type and method
            // both resolve is called.
            foreach (var asm in System.AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.GetName().Name == asmname)
                {
                    Type t = asm.GetType(qual);
                    MethodInfo m = null;

                    if (t != null)
                    {
                        m = t.GetMethod(meth, BindingFlags.Static | BindingFlags.Public);
                    }

                    if (m != null)
                    {
                        return m.Invoke(null, args);
                    }
                }
            }

            return null;
        }
    }
}
