/*
 * Binds a node control to a property of the object in each node's Tag, found by reflection from
 * DataPropertyName. GetValue returns null and SetValue does nothing when the Tag is null, the name
 * is empty or no matching property exists.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Aga.Controls.Tree;

namespace Aga.Controls.Tree.NodeControls
{
    public abstract class BindableControl : NodeControl
    {
		string _propertyName = "";
        [DefaultValue("")]
        public string DataPropertyName
        {
            get { return _propertyName; }
            set
            {
                if (_propertyName == null)
					_propertyName = string.Empty;
                _propertyName = value;
            }
        }

		/// <summary>
		/// The suffix is appended to DataPropertyName before lookup, so with "Status" and suffix
		/// "Font" it reads a property named StatusFont.
		/// </summary>
		public object GetValue(TreeNodeAdv node, string suffix="")
		{
			PropertyInfo pi = GetPropertyInfo(node, suffix);
			if (pi != null && pi.CanRead)
				return pi.GetValue(node.Tag, null);
			else
				return null;
		}

		public void SetValue(TreeNodeAdv node, object value)
		{
			PropertyInfo pi = GetPropertyInfo(node);
			if (pi != null && pi.CanWrite)
			{
				try
				{
					pi.SetValue(node.Tag, value, null);
				}
				catch (TargetInvocationException ex)
				{
					if (ex.InnerException != null)
						throw new ArgumentException(ex.InnerException.Message, ex.InnerException);
					else
						throw new ArgumentException(ex.Message);
				}
			}
		}

		/// <summary>
		/// Looks up DataPropertyName without any suffix and returns null when there is no Tag, no
		/// name or no such property.
		/// </summary>
		public Type GetPropertyType(TreeNodeAdv node)
		{
			if (node.Tag != null && !String.IsNullOrEmpty(DataPropertyName))
			{
				Type t = node.Tag.GetType();
				PropertyInfo pi = t.GetProperty(DataPropertyName);
				if (pi != null)
					return pi.PropertyType;
			}
			return null;
		}

		PropertyInfo GetPropertyInfo(TreeNodeAdv node, string suffix = "")
		{
			if (node.Tag != null && !String.IsNullOrEmpty(DataPropertyName))
			{
				Type t = node.Tag.GetType();
				return t.GetProperty(DataPropertyName + suffix);
			}
			else
				return null;
		}

		public override string ToString()
		{
			if (String.IsNullOrEmpty(DataPropertyName))
				return GetType().Name;
			else
				return String.Format("{0} ({1})", GetType().Name, DataPropertyName);
		}
	}
}
