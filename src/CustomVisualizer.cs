/*
 * Formats an object's public instance fields and properties as one "name = value, name = value"
 * string, in the declaration order given by GetFieldsAndProperties. The generic class gets this as
 * its ToString by passing itself to the static helper, so a derived type lists its own members.
 */
using System.Reflection;

public class CustomVisualizer<T>
{
	public override string ToString()
	{
		return CustomVisualizer.ToString(this);
	}
}

public static class CustomVisualizer
{
	public static string ToString(object MainObj)
	{
		string ret = "";
		if (MainObj == null)
			return ret;
		var fis = MainObj.GetType().GetFieldsAndProperties();
		for (int i = 0; i < fis.Length; i++)
		{
			// Indexers are skipped before reading, because GetValue reads a property with no index
			// arguments.
			if ((fis[i] is PropertyInfo) && (fis[i] as PropertyInfo).GetIndexParameters().Length > 0)
				continue;
			object o = fis[i].GetValue(MainObj);
			string s;
			if (fis[i].Name == "parent")
				continue;
			// Nullable types are unwrapped here, so a char? member takes the char branch and can
			// still hold null.
			var t = fis[i].GetUnderlyingType();
			string tn = t.ToString();
			// A List<Foo> holding 3 items prints as Foo(3), not its contents.
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
			{
				var ilist = o as System.Collections.IList;
				tn = t.GetGenericArguments()[0].Name;
				if (ilist == null)
					s = "null";
				else
					s = tn + "(" + ilist.Count + ")";
			}
			else if (tn == "System.Char")
			{
				if (o == null)
					s = "null";
				else if ((char)o == '\0')
					s = "\\0";
				else
					s = o.ToString();
			}
			else if (tn == "System.String")
			{
				// Null or empty strings are left out entirely; a value such as "a b" is printed
				// inside quotes.
				if (string.IsNullOrEmpty(o as string))
					continue;
				s = o.ToString();
				if (s.Contains(" "))
					s = "\"" + s + "\"";
			}
			else if (o == null)
				s = "null";
			else
				s = o.ToString();

			if (fis[i].Name.Contains("unused"))
				continue;

			if (ret != "")
				ret += ", ";
			ret = ret + fis[i].Name + " = " + s;
		}

		return ret;
	}
}
