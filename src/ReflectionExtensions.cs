/*
 * Reflection helpers that treat fields and properties alike as MemberInfo: reading and writing
 * values, finding members by name, listing them in declaration order through attribute filters,
 * converting them to strings or dictionaries, comparing, and deep cloning. GetFieldsAndProperties
 * is the common listing step for ToStringArray, ToDictionary, ComplexEquals and DeepClone, and
 * GetValue and SetValue are the shared accessors. DeepClone recurses through members and, for
 * lists, re-attaches event handlers through ReconnectEvents, using chained back-trace functions
 * that map original objects to their clones.
 */
using CaldaRel;

using System;
using System.Collections;
using System.Linq.Expressions;
using Microsoft.CSharp;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

public static class ReflectionExtensions
{

	public static System.Type GetUnderlyingType(this MemberInfo member)
	{
		System.Type type;
		switch (member.MemberType)
		{
			case MemberTypes.Field:
				type = ((FieldInfo)member).FieldType;
				break;
			case MemberTypes.Property:
				type = ((PropertyInfo)member).PropertyType;
				break;
			case MemberTypes.Event:
				type = ((EventInfo)member).EventHandlerType;
				break;
			default:
				throw new ArgumentException("member must be if type FieldInfo, PropertyInfo or EventInfo", "member");
		}
		// An int? member reports int; an event reports its handler delegate type.
		return Nullable.GetUnderlyingType(type) ?? type;
	}

	public static object GetValue(this MemberInfo member, object target)
	{
		// Properties are read with null index arguments, so an indexer fails here.
		if (member is PropertyInfo)
			return (member as PropertyInfo).GetValue(target, null);
		else if (member is FieldInfo)
			return (member as FieldInfo).GetValue(target);
		else
			throw new Exception("member must be either PropertyInfo or FieldInfo");
	}

	public static void SetValue(this MemberInfo member, object target, object value)
	{
		if (member is PropertyInfo)
			(member as PropertyInfo).SetValue(target, value, null);
		else if (member is FieldInfo)
			(member as FieldInfo).SetValue(target, value);
		else
			throw new Exception("destinationMember must be either PropertyInfo or FieldInfo");
	}

	public static T MemberValue<T>(this object source, string memberName)
	{
		// Takes the first public member with that name, and throws when none exists or the cast
		// does not match.
		return (T)source.GetType().GetMember(memberName)[0].GetValue(source);
	}

	public static bool HasAttribute<T>(this MethodInfo method)
	{
		return method.GetCustomAttributes(typeof(T), false).Length > 0;
	}

	// returns field or property info
	public static MemberInfo GetFieldOrProperty(this System.Type type, string name, BindingFlags bindingAttr = BindingFlags.Public | BindingFlags.Instance)
	{
		MemberInfo f = type.GetField(name, bindingAttr);
		if (f != null)
			return f;
		f = type.GetProperty(name, bindingAttr);
		return f;
	}

	/// <summary>
	/// The same lookup as GetFieldOrProperty, but non-public members are included by default; null
	/// when neither a field nor a property matches.
	/// </summary>
	public static MemberInfo GetMemberInfo(this System.Type type, string name, BindingFlags bindingAttr = BindingFlags.Public|BindingFlags.Instance|BindingFlags.NonPublic)
	{
		MemberInfo f = type.GetField(name, bindingAttr);
		if (f != null)
			return f;
		f = type.GetProperty(name, bindingAttr);
		return f;
	}

	public static bool DebugBreakIfFalse(bool b)
	{
		// The argument comes back unchanged, so this can wrap a condition; it breaks only when a
		// debugger is attached.
		if(b)
			return b;
		if (Debugger.IsAttached)
			Debugger.Break();
		return b;
	}

	public static bool GetMemberValue<T>(this object o, ref T t, string name, BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
	{
		// t is reset first, so on every false return the caller holds default(T); a member whose
		// value is null also yields false.
		t = default(T);
		if (o == null)
			return false;
		MemberInfo info = GetMemberInfo(o.GetType(), name, bindingAttr);
		if (info == null)
			return false;
		t = (T)info.GetValue(o);
		if (t == null)
			return false;
		return true;
	}

	public static bool SetMemberValue(this object o, string fieldOrProperty, object v, BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
	{
		if (o == null)
			return false;
		MemberInfo info = GetMemberInfo(o.GetType(), fieldOrProperty, bindingAttr);
		if (info == null)
			return false;
		// Converts through IConvertible, so strings can set numeric members; a null value is set as
		// it is (a nullable member gets null), an enum target throws here.
		object newv = v == null ? null : Convert.ChangeType(v, info.GetUnderlyingType());
		info.SetValue(o, newv);
		return true;
	}

	public static bool IsSerialized(this MemberInfo mi)
	{
		// Attributes are matched by type name, so any attribute class whose name ends in
		// NoSerializeAttribute counts without a reference to its assembly.
		foreach (var a in mi.GetCustomAttributes(true))
			if (
				(a.GetType() == typeof(NonSerializedAttribute)) ||
				(a.GetType().ToString().EndsWith("NoSerializeAttribute")) ||
				(a.GetType().ToString() == "System.Xml.Serialization.XmlIgnoreAttribute")
				)
				return false;
		return true;
	}

	public static bool IsBrowsable(this MemberInfo mi)
	{
		foreach (var a in mi.GetCustomAttributes(true))

			if (
				(a.GetType() == typeof(NonSerializedAttribute)) ||
				(a.GetType().ToString().EndsWith("NoSerializeAttribute")) ||
				(a.GetType().ToString() == "System.Xml.Serialization.XmlIgnoreAttribute") ||
				(a is BrowsableAttribute && !((BrowsableAttribute)a).Browsable)
				)
				return false;
		return true;
	}

	static bool PickUpAny(this MemberInfo mi)
	{
		return true;
	}

	public static MemberInfo[] GetFieldsAndProperties(this System.Type type, Func<MemberInfo, bool> ff, BindingFlags flags = BindingFlags.Instance | BindingFlags.Public)
	{
		if (ff == null)
			ff = PickUpAny;
		var ret = new List<MemberInfo>();
		ret.AddRange(type.GetFields(flags));
		ret.AddRange(type.GetProperties(flags));

		// sort by metadatatoken, which effectively sorts by the order that members are declared in the .cs file
		ret = ret.OrderBy(x => x.MetadataToken).ToList();
		// After RemoveAt the index steps back, so the element that moves into slot i is tested as
		// well.
		for (int i = 0; i < ret.Count; i++)
		{
			if (!ff(ret[i]))
			{
				ret.RemoveAt(i);
				i--;
			}
		}
		return ret.ToArray();
	}

	public static MemberInfo[] GetFieldsAndProperties(this System.Type type, BindingFlags flags = BindingFlags.Instance | BindingFlags.Public)
	{
		return type.GetFieldsAndProperties(null, BindingFlags.Instance | BindingFlags.Public);
	}

	public static MemberInfo[] GetSerializableFieldsAndProperties(this System.Type type, bool bFilterOutBrowsable = false)
	{
		// IsBrowsable rejects everything IsSerialized rejects and more, so true gives the shorter
		// list.
		return type.GetFieldsAndProperties(bFilterOutBrowsable ? new Func<MemberInfo, bool>(IsBrowsable) : new Func<MemberInfo, bool>(IsSerialized));
	}

	public static string[] ToStringArray(this object o, bool bTakeAll = false)
	{

		// Without bTakeAll only the browsable members are taken.
		Func<MemberInfo, bool> ff = bTakeAll ? new Func<MemberInfo, bool>(PickUpAny) : new Func<MemberInfo, bool>(IsBrowsable);
		var ret = new List<string>();
		if (o == null)
			return ret.ToArray();
		foreach (var mi in o.GetType().GetFieldsAndProperties(ff))
		{
			object r = mi.GetValue(o);
			try
			{
				// A null value converts to a null entry; a member that is not IConvertible throws
				// and becomes "".
				ret.Add((string)Convert.ChangeType(r, typeof(string)));
			}
			catch
			{
				ret.Add("");
			}
		}

		return ret.ToArray();
	}

	public static object InvokeFunction(string function, params object[] args)
	{
		// The first segment is the assembly name and also stays part of the class name:
		// "Tools.Tools.Util.Run" looks in assembly Tools for class Tools.Util and method Run.
		List<string> sl = function.Split('.').ToList();
		string assemblyname = sl[0];
		string funcname = sl.Last();
		sl.RemoveAt(sl.Count - 1);
		string classname = string.Join(".", sl);

		foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
		{
			if (a.GetName().Name == assemblyname)
			{
				var type = a.GetType(classname);
				MethodInfo method = null;
				if (type != null)
					method = type.GetMethod(funcname, BindingFlags.Static | BindingFlags.Public);
				if (method != null)
				{
					return method.Invoke(null, args);
				}
			}
		}

		// Null comes back both when no public static method matched and when the method itself
		// returned null.
		return null;
	}

	public static Dictionary<string, object> ToDictionary<T>(this T t)
	{
		var ret = new Dictionary<string, object>();
		foreach (var fi in t.GetType().GetFieldsAndProperties())
		{
			string name = fi.Name;
			// Members hidden with Browsable(false) are left out; a DisplayName becomes the key,
			// and a later member with the same key overwrites the earlier one.
			if (fi.GetCustomAttribute<BrowsableAttribute>() != null)
			{
				if (!fi.GetCustomAttribute<BrowsableAttribute>().Browsable)
					continue;
			}
			var dna = fi.GetCustomAttribute<System.ComponentModel.DisplayNameAttribute>();
			if (dna != null)
			{
				name = dna.DisplayName;
			}

			ret[name] = fi.GetValue(t);
		}
		return ret;
	}

	public static MemberExpression GetMemberInfo(Expression method)
	{
		var lambda = method as LambdaExpression;

		if (lambda == null)
			throw new ArgumentNullException("GetMemberInfo: Invalid lambda expression");

		MemberExpression memberExpr = null;

		// A lambda typed to return object wraps a value-type member in a Convert node, as with x
		// => x.Count, so the member access is taken from inside it.
		if (lambda.Body.NodeType == ExpressionType.Convert)
		{
			memberExpr = ((UnaryExpression)lambda.Body).Operand as MemberExpression;
		}
		else if (lambda.Body.NodeType == ExpressionType.MemberAccess)
		{
			memberExpr = lambda.Body as MemberExpression;
		}

		if (memberExpr == null)
		{
			throw new ArgumentException("GetMemberInfo: Invalid lambda expression (2)");
		}
		return memberExpr;

	}

	public static string GetName(this Type type)
	{
		var name = type.Name;

		if (!type.IsGenericType) return name;

		var iBacktick = name.IndexOf('`');
		if (iBacktick > 0)
			name = name.Remove(iBacktick);

		// Arguments are named recursively: List<Dictionary<string, int>> gives
		// "List<Dictionary<String, Int32>>".
		var genericArgTypes = type.GetGenericArguments().Select(x => x.GetName());
		name += "<" + string.Join(", ", genericArgTypes) + ">";

		return name;
	}

	/// <summary>
	/// Copies the handlers of obj's events onto newObj. Each private delegate field is paired with
	/// the first event whose name the field name ends with, such as field m_Changed with event
	/// Changed, and that event is then removed so it is paired only once.
	/// </summary>
	private static void ReconnectEvents(object newObj, object obj, Func<object, object> backTraceThis)
	{
		var events = obj.GetType().GetEvents().ToList();
		if (events.Count == 0)
			return;

		var flinfos = obj.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
		for (int i = 0; i < flinfos.Length; i++ )
		{
			var fi = flinfos[i];
			if (fi.FieldType.IsSubclassOf(typeof(Delegate)))
			{
				var ai = events.Where(x => fi.Name.EndsWith(x.Name)).FirstOrDefault();
				if (ai == null)
					continue;
				events.Remove(ai);
				var value = fi.GetValue(obj);
				if (value == null)
					continue;

				var del = value as Delegate;
				if (del == null)
					continue;

				foreach (var d in del.GetInvocationList())
				{
					object oldTarget = d.Target;
					// Each handler's target is mapped to its clone; a handler whose non-null
					// target has no clone is dropped, while a static handler keeps its null
					// target.
					var newtarget = backTraceThis(d.Target);
					if (oldTarget != null && newtarget == null)
					{
						if (Debugger.IsAttached)
							Debugger.Break();
						continue;
					}
					var newdel = Delegate.CreateDelegate(del.GetType(), newtarget, d.Method);
					ai.AddEventHandler(newObj, newdel);
				}
				
			}

		}
		return;
	}

	public static object DeepClone(this object obj, int depth = 0, Func<object, object> backTraceFunc = null)
	{
		if (obj == null)
			return null;

		object clone = null;

		// Maps the object being cloned to its clone and passes any other object to the caller's
		// mapping, so a handler pointing at an ancestor gets that ancestor's clone, and unrelated
		// targets map to null.
		Func<object, object> newBackTrace = (o) => {

			if (o == obj)
				return clone;
			if (backTraceFunc != null)
				return backTraceFunc(o);
			return null;
		};
			
		var objectType = obj.GetType();

		if (depth > 1000)
		{
			if (Debugger.IsAttached)
				Debugger.Break();
			return null;
		}

		// Arrays also implement IList, so they are excluded here and copied in the array branch.
		if (obj is IList && !objectType.IsArray)
		{
			var sourceIList = (IList)obj;
			IList newList;
			// A constructor taking an int receives the source count as capacity; otherwise the
			// parameterless constructor is used.
			var c = obj.GetType().GetConstructor(new Type[]{typeof(int)});
			if(c != null)
				newList = (IList)c.Invoke(new object[]{sourceIList.Count});
			else
				newList = (IList)Activator.CreateInstance(obj.GetType());
			clone = newList;
			foreach (var item in sourceIList)
				newList.Add(item.DeepClone(depth + 1, newBackTrace));
			ReconnectEvents(newList, obj, newBackTrace);
			return newList;
		}
		else if (objectType.IsValueType || objectType == typeof(String))
		{
			return obj;
		}
		else if (objectType.IsArray)
		{
			var elementType = objectType.GetElementType();
			var arr = obj as Array;
			System.Array ret = Array.CreateInstance(elementType, arr.Length);
			for (var i = 0; i < arr.Length; i++)
				ret.SetValue(arr.GetValue(i).DeepClone(depth + 1, newBackTrace), i);
			return Convert.ChangeType(ret, obj.GetType());
		}
		else if (objectType.IsClass)
		{

			object ret;
			
			if(obj.GetType().GetConstructor(new Type[]{}) == null)
			{
				// With no parameterless constructor, the type needs a constructor taking the
				// source object, which does the copy itself; no members are cloned here.
				return Activator.CreateInstance(obj.GetType(), obj);
			}
			else
			{
				ret = Activator.CreateInstance(obj.GetType());
			}

			clone = ret;

			var members = objectType.GetFieldsAndProperties(BindingFlags.Instance | BindingFlags.Public);
			foreach (var mi in members)
			{
				// Back-reference members are skipped, so the clone keeps what its constructor set
				// and does not recurse into its owner.
				if (mi.Name == "parent" || mi.Name == "_owner")
					continue;
				// Only properties with a public setter and no index parameters are copied; null
				// values leave the new instance's own value.
				if(mi is PropertyInfo)
					if ((mi as PropertyInfo).GetSetMethod() == null || (mi as PropertyInfo).GetIndexParameters().Length > 0)
						continue;
				object member = mi.GetValue(obj);
				if (member != null)
				{
					mi.SetValue(ret, member.DeepClone(depth + 1, newBackTrace));
				}
			}
			return ret;
		}

		if (Debugger.IsAttached)
			Debugger.Break();
		return null;
	}

	public static T GetCustomAttribute<T>(this MemberInfo element) where T: Attribute
	{
		// Inherited attributes are searched; the first instance of T wins, and null comes back
		// when there is none.
		foreach (var a in element.GetCustomAttributes(true))
			if(a is T)
				return a as T;
		return null;
	}

	public static Delegate CreateGetValueFunction(this System.Type type, string propPath)
	{
		var param = Expression.Parameter(type, "p");
		string[] sl = propPath.Split('.');

		// "Address.City" on a Person type builds p => p.Address.City and compiles it; the result
		// is invoked through DynamicInvoke or cast to the matching Func, and a null Address throws
		// at call time.
		LambdaExpression ret = Expression.Lambda(Expression.PropertyOrField(param, sl[0]), param);
		for (int i = 1; i < sl.Length; i++ )
		{
			ret = Expression.Lambda(Expression.PropertyOrField(ret.Body, sl[i]), param);
		}

		return ret.Compile();
	}

	public static bool IsList(this System.Type type)
	{
		if (!type.IsGenericType)
			return false;
		Type t = type.GetGenericTypeDefinition();
		// Only closed ObservableBindingList<> or List<> types match; arrays, derived classes and
		// other collections return false.
		if (t == typeof(ObservableBindingList<>))
			return true;
		if (t == typeof(List<>))
			return true;

		return false;

	}

	// compares the public fields and properties of two objects
	public static bool ComplexEquals(this object from, object to)
	{
		if (to == null)
			return false;

		// simple methods: we only take into account that fields or properties - all others are ignored
		foreach (var fi in from.GetType().GetFieldsAndProperties())
		{
			var o1 = fi.GetValue(from);
			var o2 = fi.GetValue(to);
			if (!object.Equals(o1, o2))
				return false;
		}
		return true;
	}

}
