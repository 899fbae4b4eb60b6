using System;
using System.Reflection;

namespace CaldaRel.Tests
{
    /// <summary>
    /// A test on a new project: the host program has its renderer and 3D module loaded before it
    /// calls the library, and the project is new again afterwards.
    /// </summary>
    public abstract class FreshProject : IDisposable
    {
        protected FreshProject()
        {
            Assembly.Load("vm-viewer");
            Assembly.Load("VdcModuleVm");
            VdcProject.Instance.NewProject();
        }

        public virtual void Dispose()
        {
            VdcProject.dynSketchForm = null;
            VdcProject.Instance.NewProject();
        }
    }
}
