/*
 * Stand-in for Microsoft.Management.Infrastructure: CIM instances, their properties and the
 * keyed collections that hold them. Values are plain .NET objects; nothing native behind them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Management.Infrastructure;

public class CimInstance : IDisposable
{
	public CimInstance(string className, string namespaceName)
		: this(className, namespaceName, null)
	{
	}

	internal CimInstance(string className, string namespaceName, string serverName)
	{
		CimSystemProperties = new CimSystemProperties(className, namespaceName, serverName);
		CimInstanceProperties = new CimKeyedCollection<CimProperty>(property => property.Name);
	}

	public CimKeyedCollection<CimProperty> CimInstanceProperties { get; }

	public CimSystemProperties CimSystemProperties { get; }

	public void Dispose()
	{
	}

	public override string ToString()
	{
		return CimSystemProperties.ClassName;
	}

	// Value of a property, or null when the instance does not hold it.
	internal object Get(string name)
	{
		return CimInstanceProperties[name]?.Value;
	}
}

public class CimSystemProperties
{
	internal CimSystemProperties(string className, string namespaceName, string serverName)
	{
		ClassName = className;
		Namespace = namespaceName;
		ServerName = serverName;
	}

	public string ClassName { get; }

	public string Namespace { get; }

	public string ServerName { get; }
}

public class CimProperty
{
	private CimProperty(string name, object value, CimType type, CimFlags flags)
	{
		Name = name ?? throw new ArgumentNullException(nameof(name));
		Value = value;
		CimType = type;
		Flags = flags;
	}

	public string Name { get; }

	public object Value { get; set; }

	public CimType CimType { get; }

	public CimFlags Flags { get; }

	public static CimProperty Create(string name, object value, CimFlags flags)
	{
		return new CimProperty(name, value, CimTypes.Of(value), flags);
	}

	public static CimProperty Create(string name, object value, CimType type, CimFlags flags)
	{
		return new CimProperty(name, value, type, flags);
	}
}

public class CimKeyedCollection<T> : IEnumerable<T> where T : class
{
	readonly List<T> items = new List<T>();
	readonly Func<T, string> nameOf;

	internal CimKeyedCollection(Func<T, string> nameOf)
	{
		this.nameOf = nameOf;
	}

	public T this[string name] => items.Find(item => string.Equals(nameOf(item), name, StringComparison.OrdinalIgnoreCase));

	public int Count => items.Count;

	public void Add(T item)
	{
		if (item == null)
			throw new ArgumentNullException(nameof(item));
		if (this[nameOf(item)] != null)
			throw new CimException(NativeErrorCode.AlreadyExists, "An element named '" + nameOf(item) + "' already exists in the collection.");
		items.Add(item);
	}

	public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class CimReadOnlyKeyedCollection<T> : IEnumerable<T> where T : class
{
	readonly List<T> items;
	readonly Func<T, string> nameOf;

	internal CimReadOnlyKeyedCollection(IEnumerable<T> items, Func<T, string> nameOf)
	{
		this.items = new List<T>(items);
		this.nameOf = nameOf;
	}

	public T this[string name] => items.Find(item => string.Equals(nameOf(item), name, StringComparison.OrdinalIgnoreCase));

	public int Count => items.Count;

	public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

// Infers the CIM type of a .NET value, as the Create overloads without a type do.
internal static class CimTypes
{
	static readonly Dictionary<Type, CimType> scalars = new Dictionary<Type, CimType>
	{
		[typeof(bool)] = CimType.Boolean,
		[typeof(byte)] = CimType.UInt8,
		[typeof(sbyte)] = CimType.SInt8,
		[typeof(ushort)] = CimType.UInt16,
		[typeof(short)] = CimType.SInt16,
		[typeof(uint)] = CimType.UInt32,
		[typeof(int)] = CimType.SInt32,
		[typeof(ulong)] = CimType.UInt64,
		[typeof(long)] = CimType.SInt64,
		[typeof(float)] = CimType.Real32,
		[typeof(double)] = CimType.Real64,
		[typeof(char)] = CimType.Char16,
		[typeof(DateTime)] = CimType.DateTime,
		[typeof(TimeSpan)] = CimType.DateTime,
		[typeof(string)] = CimType.String,
		[typeof(CimInstance)] = CimType.Instance,
	};

	public static CimType Of(object value)
	{
		if (value == null)
			return CimType.Unknown;
		Type type = value.GetType();
		if (scalars.TryGetValue(type, out CimType scalar))
			return scalar;
		// Each *Array member lies 16 places after its scalar (BooleanArray = Boolean + 16, ...).
		if (type.IsArray && scalars.TryGetValue(type.GetElementType(), out CimType element))
			return element + 16;
		return CimType.Unknown;
	}
}
