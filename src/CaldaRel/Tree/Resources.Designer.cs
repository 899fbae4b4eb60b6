namespace CaldaRel.Tree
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
          resourceMan = new global::System.Resources.ResourceManager("CaldaRel.Tree.Resources", typeof(Resources).Assembly);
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

    internal static global::System.Drawing.Bitmap Folder
    {
      get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Folder", resourceCulture); }
    }

    internal static global::System.Drawing.Bitmap FolderClosed
    {
      get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("FolderClosed", resourceCulture); }
    }

    internal static global::System.Drawing.Bitmap Leaf
    {
      get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Leaf", resourceCulture); }
    }

    internal static global::System.Drawing.Bitmap LeafDeleted
    {
      get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("LeafDeleted", resourceCulture); }
    }

    internal static global::System.Drawing.Bitmap LeafUpdated
    {
      get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("LeafUpdated", resourceCulture); }
    }
  }
}
