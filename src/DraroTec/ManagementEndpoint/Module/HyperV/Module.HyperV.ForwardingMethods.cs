/*
 * Collects small forwarding helpers, each a sealed class whose static DisposeTreeNode method does
 * a single basic operation: a string or pointer comparison, a cast or as-conversion, an array
 * allocation, an array length read as nuint, a typeof handle lookup, clearing a nullable through
 * ref, or a three-way string join. The methods hold no state and do not call each other, so each
 * result depends only on its arguments, or on nothing for the type-handle methods. Between them
 * sit classes that carry only a static field: either a shared mutable value, such as a stack-frame
 * list or a CIM instance sequence, or a readonly reference to the class's own type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Reflection;
using System.Security;
using System.Threading;
using Microsoft.Management.Infrastructure;


namespace DraroTec.ManagementEndpoint.Module.HyperV
{
	internal sealed class OptionsServiceLineSite
	{
		internal static bool DisposeTreeNode(string nextKeywords, string childCategory)
		{
			// The string != operator compares values ordinally, not references. A separately built
			// "ab" against "ab" returns false, null against null returns false, and null against
			// "" returns true.
			return nextKeywords != childCategory;
		}
	}

	internal sealed class GroupResolverLineSite
	{
		internal static string[] DisposeTreeNode(object nextKeywords)
		{
			// A direct cast passes null through as null. Any non-null object that is not a
			// string[] throws InvalidCastException instead of returning null, which is unlike the
			// as-based helpers in this file.
			return (string[])nextKeywords;
		}
	}

	internal sealed class ReferenceHelperLineSite
	{
		internal static void DisposeTreeNode(ref DateTime? nextKeywords)
		{
			// Writing through ref clears the caller's own variable, so HasValue is false on the
			// caller's side afterwards. The int? and long? helpers further down work the same way.
			nextKeywords = null;
		}
	}

	internal sealed class OutlineConverterLineSite
	{
		internal static RuntimeTypeHandle DisposeTreeNode()
		{
			// MulticastDelegate is the base type of every delegate type. Type.GetTypeFromHandle
			// turns the returned handle back into the Type object.
			return typeof(MulticastDelegate).TypeHandle;
		}
	}

	internal sealed class ViewDesignerLineSite
	{
		internal static nuint DisposeTreeNode(ushort[] nextKeywords)
		{
			// Length is an int that is never negative, so widening it to nuint keeps the value: a
			// 5-element array yields 5. A null array throws NullReferenceException on the Length
			// read, and the same holds for each length helper below.
			return (nuint)nextKeywords.Length;
		}
	}

	internal sealed class ViewConverterLineSite
	{
		internal static RuntimeTypeHandle DisposeTreeNode()
		{
			return typeof(long).TypeHandle;
		}
	}

	internal sealed class PartitionCollectionLineSite
	{
		internal static nuint DisposeTreeNode(ManagementBaseObject[] nextKeywords)
		{
			return (nuint)nextKeywords.Length;
		}
	}

	internal sealed class PageSerializerLineSite
	{
		internal static string[] DisposeTreeNode(int nextKeywords)
		{
			// All slots start as null, a count of 0 gives an empty array, and a negative count
			// throws OverflowException. The other allocating helpers follow the same rule, with
			// elements defaulting to 0 for numeric types and null for reference types.
			return new string[nextKeywords];
		}
	}

	internal sealed class DeviceTableLineSite
	{
		internal static ControlEditorEditorInvoker DisposeTreeNode(object nextKeywords)
		{
			// The target type is the ControlEditorEditorInvoker delegate declared with the static
			// fields. A delegate of any other type throws InvalidCastException even if its
			// signature is identical, because delegate types are not interchangeable.
			return (ControlEditorEditorInvoker)nextKeywords;
		}
	}

	internal sealed class MenuItemStreamLineSite
	{
		internal static byte[] DisposeTreeNode(int nextKeywords)
		{
			return new byte[nextKeywords];
		}
	}

	internal sealed class TextFileListLineSite
	{
		internal static nuint DisposeTreeNode(object[] nextKeywords)
		{
			return (nuint)nextKeywords.Length;
		}
	}

	internal sealed class ConditionInvokerLineSite
	{
		internal static bool DisposeTreeNode(IntPtr nextKeywords, nint childCategory)
		{
			// nint and IntPtr are the same type, so this compares two native-sized integers with
			// no conversion. For example, IntPtr.Zero against (nint)0 gives true.
			return nextKeywords == childCategory;
		}
	}

	internal sealed class ProcessSettingsLineSite
	{
		internal static nuint DisposeTreeNode(Process[] nextKeywords)
		{
			return (nuint)nextKeywords.Length;
		}
	}

	internal sealed class OutlineSetLineSite
	{
		internal static ThreadAbortException DisposeTreeNode(object nextKeywords)
		{
			// The as conversion returns null both for a null argument and for any object that is
			// not a ThreadAbortException. The caller tests for null instead of catching a cast
			// failure.
			return nextKeywords as ThreadAbortException;
		}
	}

	internal sealed class AssemblyServiceLineSite
	{
		/// <summary>
		/// This mutable list is shared by all callers and has no initializer, so it reads as null
		/// until some code assigns it. List&lt;T&gt; does not guard concurrent writes.
		/// </summary>
		internal static List<StackFrame> nextKeywords;
	}

	internal sealed class ProcessContextLineSite
	{
		internal static nuint DisposeTreeNode(PropertyInfo[] nextKeywords)
		{
			return (nuint)nextKeywords.Length;
		}
	}

	internal sealed class ProjectManagerLineSite
	{
		internal static IDisposable DisposeTreeNode(object nextKeywords)
		{
			// The as conversion yields null when the object does not implement IDisposable. A
			// boxed struct that implements the interface still converts, as the boxed copy.
			return nextKeywords as IDisposable;
		}
	}

	internal sealed class ProjectListLineSite
	{
		internal static Exception DisposeTreeNode(object nextKeywords)
		{
			// This cast throws InvalidCastException for a non-Exception object, while
			// DeviceContextLineSite further down uses as and returns null for the same input. Both
			// pass null through unchanged.
			return (Exception)nextKeywords;
		}
	}

	internal sealed class XmlFileSetLineSite
	{
		internal static uint[] DisposeTreeNode(int nextKeywords)
		{
			return new uint[nextKeywords];
		}
	}

	internal sealed class ProjectOptionsLineSite
	{
		internal static nuint DisposeTreeNode(ManagementObject[] nextKeywords)
		{
			return (nuint)nextKeywords.Length;
		}
	}

	internal sealed class AddinDesignerLineSite
	{
		protected internal static readonly AddinDesignerLineSite nextKeywords;
	}

	internal sealed class ResourceAttributeLineSite
	{
		internal static string DisposeTreeNode(object nextKeywords)
		{
			return nextKeywords as string;
		}
	}

	internal sealed class PathTypeLineSite
	{
		internal static RuntimeTypeHandle DisposeTreeNode()
		{
			return typeof(FormScopeEditorInvoker).TypeHandle;
		}
	}

	internal sealed class EditorTypeLineSite
	{
		internal static nuint DisposeTreeNode(Assembly[] nextKeywords)
		{
			return (nuint)nextKeywords.Length;
		}
	}

	internal sealed class ImageTreeLineSite
	{
		internal static nuint DisposeTreeNode(string[] nextKeywords)
		{
			return (nuint)nextKeywords.Length;
		}
	}

	internal sealed class VectorSettingsLineSite
	{
		internal static byte[] DisposeTreeNode(object nextKeywords)
		{
			return (byte[])nextKeywords;
		}
	}

	internal sealed class ServerLineSite
	{
		internal static ConstructorInfo DisposeTreeNode(object nextKeywords)
		{
			return (ConstructorInfo)nextKeywords;
		}
	}

	internal sealed class ConditionStreamLineSite
	{
		/// <summary>
		/// The stored sequence may be lazily evaluated, so each enumeration of it can redo the
		/// underlying work and yield different instances.
		/// </summary>
		internal static IEnumerable<CimInstance> nextKeywords;
	}

	internal sealed class PluginScopeLineSite
	{
		internal static bool DisposeTreeNode(string nextKeywords, string childCategory)
		{
			return nextKeywords == childCategory;
		}
	}

	internal sealed class XmlFileAttributeLineSite
	{
		internal static MethodInfo DisposeTreeNode(object nextKeywords)
		{
			return nextKeywords as MethodInfo;
		}
	}

	internal sealed class FormConverterLineSite
	{
		internal static List<DeploymentSerializerEditorInvoker> nextKeywords;
	}

	internal sealed class ActionLayoutEditorInvoker
	{
		internal static readonly ActionLayoutEditorInvoker nextKeywords;
	}

	internal sealed class ConfigResolverLineSite
	{
		protected internal static readonly ConfigResolverLineSite nextKeywords;
	}

	internal sealed class AddinAttributeEditorInvoker
	{
		internal static readonly AddinAttributeEditorInvoker nextKeywords;
	}

	internal sealed class ActionTreeLineSite
	{
		protected internal static readonly ActionTreeLineSite nextKeywords;
	}

	internal sealed class ControlLineSite
	{
		protected internal static readonly ControlLineSite nextKeywords;
	}

	internal sealed class BitmapSetLineSite
	{
		internal static object[] nextKeywords;
	}

	internal sealed class FileInfoEditorInvoker
	{
		protected internal static readonly FileInfoEditorInvoker nextKeywords;
	}

	internal sealed class DialogServiceEditorInvoker
	{
		protected internal static readonly DialogServiceEditorInvoker nextKeywords;
	}

	internal sealed class AddinStackEditorInvoker
	{
		protected internal static readonly AddinStackEditorInvoker nextKeywords;
	}

	internal sealed class DomainTypeEditorInvoker
	{
		protected internal static readonly DomainTypeEditorInvoker nextKeywords;
	}

	internal sealed class DockingPaneFactoryEditorInvoker
	{
		internal static readonly DockingPaneFactoryEditorInvoker nextKeywords;
	}

	internal sealed class ActivatorEditorLineSite
	{
		internal static byte[] nextKeywords;
	}

	internal sealed class AssistantTokenLineSite
	{
		internal static readonly AssistantTokenLineSite nextKeywords;
	}

	internal sealed class PluginTreeLineSite
	{
		internal static RuntimeTypeHandle DisposeTreeNode()
		{
			return typeof(DeviceDictionaryEditorInvoker).TypeHandle;
		}
	}

	internal sealed class ProjectResolverLineSite
	{
		internal static string DisposeTreeNode(string nextKeywords, string childCategory, string wrapper)
		{
			// String concatenation treats null as empty, so ("a", null, "c") yields "ac" and three
			// nulls yield "". The result is never null.
			return nextKeywords + childCategory + wrapper;
		}
	}

	internal sealed class AddinConverterLineSite
	{
		internal static readonly AddinConverterLineSite nextKeywords;
	}

	internal sealed class DeviceHelperLineSite
	{
		protected internal static readonly DeviceHelperLineSite nextKeywords;
	}

	internal sealed class ResourceInfoLineSite
	{
		internal static RuntimeTypeHandle DisposeTreeNode()
		{
			return typeof(string).TypeHandle;
		}
	}

	internal sealed class RegistrySerializerLineSite
	{
		internal static object[] DisposeTreeNode(int nextKeywords)
		{
			return new object[nextKeywords];
		}
	}

	internal sealed class GroupLineSite
	{
		internal static RuntimeTypeHandle DisposeTreeNode()
		{
			return typeof(BradeVanModuleHyperV).TypeHandle;
		}
	}

	internal sealed class DeviceContextLineSite
	{
		internal static Exception DisposeTreeNode(object nextKeywords)
		{
			return nextKeywords as Exception;
		}
	}

	internal sealed class DeviceLoaderLineSite
	{
		internal static Assembly[] DisposeTreeNode(int nextKeywords)
		{
			return new Assembly[nextKeywords];
		}
	}

	internal sealed class DialogLayoutLineSite
	{
		internal static SecurityException DisposeTreeNode(object nextKeywords)
		{
			return nextKeywords as SecurityException;
		}
	}

	internal sealed class DirectoryProviderLineSite
	{
		internal static nuint DisposeTreeNode(ParameterInfo[] nextKeywords)
		{
			return (nuint)nextKeywords.Length;
		}
	}

	internal sealed class DirectorySerializerLineSite
	{
		internal static void DisposeTreeNode(ref int? nextKeywords)
		{
			nextKeywords = null;
		}
	}

	internal sealed class DirectorySiteLineSite
	{
		internal static IList DisposeTreeNode(object nextKeywords)
		{
			return nextKeywords as IList;
		}
	}

	internal sealed class DiskDictionaryLineSite
	{
		internal static ManagementObject[] DisposeTreeNode(int nextKeywords)
		{
			return new ManagementObject[nextKeywords];
		}
	}

	internal sealed class DiskManagerLineSite
	{
		internal static RuntimeTypeHandle DisposeTreeNode()
		{
			return typeof(bool).TypeHandle;
		}
	}

	internal sealed class FunctionDesignerLineSite
	{
		internal static DialogHelperEditorInvoker DisposeTreeNode(object nextKeywords)
		{
			return (DialogHelperEditorInvoker)nextKeywords;
		}
	}

	internal sealed class FunctionTypeLineSite
	{
		internal static TreeNodeTreeEditorInvoker DisposeTreeNode(object nextKeywords)
		{
			return (TreeNodeTreeEditorInvoker)nextKeywords;
		}
	}

	internal sealed class GroupContextLineSite
	{
		internal static void DisposeTreeNode(ref long? nextKeywords)
		{
			nextKeywords = null;
		}
	}

	internal sealed class PathLayoutLineSite
	{
		internal static string DisposeTreeNode(object nextKeywords)
		{
			return (string)nextKeywords;
		}
	}

	internal sealed class ProcessLoaderLineSite
	{
		internal static ushort[] DisposeTreeNode(object nextKeywords)
		{
			return (ushort[])nextKeywords;
		}
	}

	internal sealed class SelectionResolverLineSite
	{
		internal static RuntimeTypeHandle DisposeTreeNode()
		{
			return typeof(int).TypeHandle;
		}
	}

	internal sealed class ServerSettingsLineSite
	{
		internal static nuint DisposeTreeNode(FieldInfo[] nextKeywords)
		{
			return (nuint)nextKeywords.Length;
		}
	}

	internal sealed class ServerStackLineSite
	{
		internal static Dictionary<StackFrame, object[]> DisposeTreeNode(object nextKeywords)
		{
			// Generic types are invariant, so only a Dictionary<StackFrame, object[]> converts. A
			// Dictionary<StackFrame, object> gives null. A static field of this exact type lives
			// in EmulatorInvokerLineSite.
			return nextKeywords as Dictionary<StackFrame, object[]>;
		}
	}

	internal sealed class SolutionLayoutLineSite
	{
		internal static MethodInfo DisposeTreeNode(object nextKeywords)
		{
			return (MethodInfo)nextKeywords;
		}
	}

	internal sealed class StreamContextLineSite
	{
		internal static Type[] DisposeTreeNode(int nextKeywords)
		{
			return new Type[nextKeywords];
		}
	}

	internal sealed class SymbolProviderLineSite
	{
		internal static char[] DisposeTreeNode(int nextKeywords)
		{
			return new char[nextKeywords];
		}
	}

	internal sealed class TemplateTableLineSite
	{
		internal static QueueSetEditorInvoker DisposeTreeNode(object nextKeywords)
		{
			return (QueueSetEditorInvoker)nextKeywords;
		}
	}
}
