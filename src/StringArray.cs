/*
 * Holds one string per browsable member of T, placed by declaration order, and lets callers read
 * or write a slot by member name or by a lambda that selects the member. The name-to-position map
 * is built once in the constructor, and its size fixes the length of Values.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

public class StringArray<T> where T: class
{

	public string[] Values;
	Dictionary<string, int> lookup = new Dictionary<string, int>();

	public StringArray()
	{
		var fields = typeof(T).GetFieldsAndProperties(ReflectionExtensions.IsBrowsable);

		int i = 0;
		foreach (var fi in fields)
		{
			lookup[fi.Name] = i++;
		}
		Values = new string[i];
	}

	/// <summary>
	/// row[x =&gt; x.Name] resolves to the same slot as row["Name"]; a name not in the map throws
	/// KeyNotFoundException.
	/// </summary>
	public string this[Expression<Func<T, object>> action]
	{
		get
		{
			var memberName = ReflectionExtensions.GetMemberInfo(action).Member.Name;
			return Values[lookup[memberName]];
		}
		set
		{
			var memberName = ReflectionExtensions.GetMemberInfo(action).Member.Name;
			Values[lookup[memberName]] = value;
		}
	}

	public string this[string name]
	{
		get
		{
			return Values[lookup[name]];
		}
		set
		{
			Values[lookup[name]] = value;
		}
	}

	public int GetFieldOrPropertyColumnIndex(Expression<Func<T, object>> action)
	{
		var memberName = ReflectionExtensions.GetMemberInfo(action).Member.Name;
		return lookup[memberName];

	}
}
