namespace CaldaRel.Properties
{
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal class Resources
  {
    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    internal Resources()
    {
    }

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager
    {
      get
      {
        if (object.ReferenceEquals(resourceMan, null))
        {
          resourceMan = new global::System.Resources.ResourceManager("CaldaRel.Properties.Resources", typeof(Resources).Assembly);
        }
        return resourceMan;
      }
    }

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture
    {
      get { return resourceCulture; }
      set { resourceCulture = value; }
    }

    internal static global::System.Drawing.Bitmap ME_export
    {
      get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("ME_export", resourceCulture); }
    }

    internal static global::System.Drawing.Bitmap ME_import_globe_16
    {
      get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("ME_import_globe_16", resourceCulture); }
    }

    internal static global::System.Drawing.Bitmap NewProject
    {
      get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("NewProject", resourceCulture); }
    }

    internal static string Public_Key
    {
      get { return ResourceManager.GetString("Public_Key", resourceCulture); }
    }
  }
}
