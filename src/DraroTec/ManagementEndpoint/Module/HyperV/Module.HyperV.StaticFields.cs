/*
 * Declares holder types for static fields that other code reads and writes. Most are sealed
 * classes whose only member is a static readonly field of the class's own type with no
 * initializer. A few carry mutable static fields of library types, such as WMI query objects, a
 * memory stream, an assembly, an exception and a stack-frame dictionary, which act as state shared
 * by every caller. Two delegate types and two static classes of constants complete the set. No
 * member here assigns the mutable fields, so they start as null and keep whatever value is last
 * written to them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using CytaTro.Server.DraroTec;


namespace DraroTec.ManagementEndpoint.Module.HyperV
{
	internal sealed class ControlTreeEditorInvoker
	{
		/// <summary>
		/// Most classes below repeat this pattern: the field's type is the declaring class and it
		/// has no initializer. readonly confines assignment to an initializer or the class's own
		/// static constructor, and this class declares neither, so ordinary code reads null from
		/// the field. The class still gets an implicit parameterless constructor, so instances can
		/// be created with new.
		/// </summary>
		protected internal static readonly ControlTreeEditorInvoker nextKeywords;
	}

	internal sealed class ActionConverterEditorInvoker
	{
		protected internal static readonly ActionConverterEditorInvoker nextKeywords;
	}

	internal sealed class ActionSetEditorInvoker
	{
		protected internal static readonly ActionSetEditorInvoker nextKeywords;
	}

	internal sealed class ActivatorFactoryEditorInvoker
	{
		/// <summary>
		/// This field is internal rather than protected internal. Because the class is sealed, no
		/// type can derive from it, so both modifiers grant the same access: code in this assembly.
		/// </summary>
		internal static readonly ActivatorFactoryEditorInvoker nextKeywords;
	}

	internal sealed class ActivatorInfoEditorInvoker
	{
		protected internal static readonly ActivatorInfoEditorInvoker nextKeywords;
	}

	internal sealed class ActivatorProviderEditorInvoker
	{
		protected internal static readonly ActivatorProviderEditorInvoker nextKeywords;
	}

	internal sealed class ActivityInvokerEditorInvoker
	{
		protected internal static readonly ActivityInvokerEditorInvoker nextKeywords;
	}

	internal sealed class ActivityOptionsEditorInvoker
	{
		protected internal static readonly ActivityOptionsEditorInvoker nextKeywords;
	}

	internal sealed class AddinEventArgsEditorInvoker
	{
		protected internal static readonly AddinEventArgsEditorInvoker nextKeywords;
	}

	internal sealed class AddinFactoryLineSite
	{
		protected internal static readonly AddinFactoryLineSite nextKeywords;
	}

	internal sealed class AddinInfoEditorInvoker
	{
		protected internal static readonly AddinInfoEditorInvoker nextKeywords;
	}

	internal sealed class AddinInvokerLineSite
	{
		internal static readonly AddinInvokerLineSite nextKeywords;
	}

	internal sealed class AddinSerializerEditorInvoker
	{
		protected internal static readonly AddinSerializerEditorInvoker nextKeywords;
	}

	internal sealed class AddinTreeEditorInvoker
	{
		protected internal static readonly AddinTreeEditorInvoker nextKeywords;
	}

	internal sealed class AspectDesignerLineSite
	{
		protected internal static readonly AspectDesignerLineSite nextKeywords;
	}

	internal sealed class AspectInvokerLineSite
	{
		protected internal static readonly AspectInvokerLineSite nextKeywords;
	}

	internal sealed class AspectTableLineSite
	{
		protected internal static readonly AspectTableLineSite nextKeywords;
	}

	internal sealed class AspectTokenEditorInvoker
	{
		protected internal static readonly AspectTokenEditorInvoker nextKeywords;
	}

	internal sealed class AspectTreeLineSite
	{
		protected internal static readonly AspectTreeLineSite nextKeywords;
	}

	internal sealed class AssemblyManagerLineSite
	{
		protected internal static readonly AssemblyManagerLineSite nextKeywords;
	}

	internal sealed class AssemblySiteEditorInvoker
	{
		protected internal static readonly AssemblySiteEditorInvoker nextKeywords;
	}

	internal sealed class AssistantLayoutLineSite
	{
		protected internal static readonly AssistantLayoutLineSite nextKeywords;
	}

	internal sealed class AssistantListEditorInvoker
	{
		protected internal static readonly AssistantListEditorInvoker nextKeywords;
	}

	internal sealed class AssistantLoaderLineSite
	{
		internal static readonly AssistantLoaderLineSite nextKeywords;
	}

	internal sealed class AssistantQueueEditorInvoker
	{
		protected internal static readonly AssistantQueueEditorInvoker nextKeywords;
	}

	internal sealed class AssistantStreamEditorInvoker
	{
		protected internal static readonly AssistantStreamEditorInvoker nextKeywords;
	}

	internal sealed class BitmapConverterLineSite
	{
		protected internal static readonly BitmapConverterLineSite nextKeywords;
	}

	internal sealed class BitmapFactoryEditorInvoker
	{
		internal static readonly BitmapFactoryEditorInvoker nextKeywords;
	}

	internal sealed class BitmapSiteEditorInvoker
	{
		internal static readonly BitmapSiteEditorInvoker nextKeywords;
	}

	internal sealed class BitmapStreamLineSite
	{
		protected internal static readonly BitmapStreamLineSite nextKeywords;
	}

	internal sealed class BitmapTypeLineSite
	{
		protected internal static readonly BitmapTypeLineSite nextKeywords;
	}

	internal sealed class BookmarkContextLineSite
	{
		/// <summary>
		/// ManagementObjectCollection is IDisposable. Assigning a new value to this field drops the
		/// old reference without disposing it, so whoever overwrites the field decides when the
		/// previous collection is released.
		/// </summary>
		internal static ManagementObjectCollection nextKeywords;
	}

	internal sealed class BookmarkDesignerLineSite
	{
		protected internal static readonly BookmarkDesignerLineSite nextKeywords;
	}

	internal sealed class BookmarkEditorInvoker
	{
		protected internal static readonly BookmarkEditorInvoker nextKeywords;
	}

	internal sealed class BookmarkEditorLineSite
	{
		internal static readonly BookmarkEditorLineSite nextKeywords;
	}

	internal sealed class BookmarkProviderLineSite
	{
		internal static readonly BookmarkProviderLineSite nextKeywords;
	}

	internal sealed class BookmarkSetEditorInvoker
	{
		internal static readonly BookmarkSetEditorInvoker nextKeywords;
	}

	internal sealed class BookmarkStreamEditorInvoker
	{
		internal static readonly BookmarkStreamEditorInvoker nextKeywords;
	}

	internal sealed class BuilderContextLineSite
	{
		protected internal static readonly BuilderContextLineSite nextKeywords;
	}

	internal sealed class BuilderConverterEditorInvoker
	{
		protected internal static readonly BuilderConverterEditorInvoker nextKeywords;
	}

	internal sealed class BuilderResolverEditorInvoker
	{
		internal static readonly BuilderResolverEditorInvoker nextKeywords;
	}

	internal sealed class BuilderSiteEditorInvoker
	{
		internal static readonly BuilderSiteEditorInvoker nextKeywords;
	}

	internal sealed class ClientContextEditorInvoker
	{
		protected internal static readonly ClientContextEditorInvoker nextKeywords;
	}

	internal sealed class ClientInvokerLineSite
	{
		protected internal static readonly ClientInvokerLineSite nextKeywords;
	}

	internal sealed class ClientLoaderEditorInvoker
	{
		internal static readonly ClientLoaderEditorInvoker nextKeywords;
	}

	internal sealed class ClientQueueLineSite
	{
		/// <summary>
		/// A MemoryStream has one Position, so every code path that goes through this shared field
		/// moves the same cursor. A reader that follows a writer must seek back to 0 to see the
		/// bytes just written.
		/// </summary>
		internal static MemoryStream nextKeywords;
	}

	internal sealed class ClientSetLineSite
	{
		protected internal static readonly ClientSetLineSite nextKeywords;
	}

	internal sealed class ClientSiteLineSite
	{
		protected internal static readonly ClientSiteLineSite nextKeywords;
	}

	internal sealed class CommandEditorLineSite
	{
		internal static readonly CommandEditorLineSite nextKeywords;
	}

	internal sealed class CommandProviderEditorInvoker
	{
		protected internal static readonly CommandProviderEditorInvoker nextKeywords;
	}

	internal sealed class CommandServiceLineSite
	{
		/// <summary>
		/// The field is not readonly, so any code in the assembly can replace the stored exception.
		/// Only the most recent assignment is visible.
		/// </summary>
		internal static Exception nextKeywords;
	}

	internal sealed class ComponentAttributeLineSite
	{
		protected internal static readonly ComponentAttributeLineSite nextKeywords;
	}

	internal sealed class ComponentConverterEditorInvoker
	{
		protected internal static readonly ComponentConverterEditorInvoker nextKeywords;
	}

	internal sealed class ComponentDesignerLineSite
	{
		internal static readonly ComponentDesignerLineSite nextKeywords;
	}

	internal sealed class ComponentManagerEditorInvoker
	{
		internal static readonly ComponentManagerEditorInvoker nextKeywords;
	}

	internal sealed class ComponentOptionsEditorInvoker
	{
		protected internal static readonly ComponentOptionsEditorInvoker nextKeywords;
	}

	internal sealed class ComponentScopeEditorInvoker
	{
		protected internal static readonly ComponentScopeEditorInvoker nextKeywords;
	}

	internal sealed class ComponentServiceEditorInvoker
	{
		protected internal static readonly ComponentServiceEditorInvoker nextKeywords;
	}

	internal sealed class ComponentSetLineSite
	{
		protected internal static readonly ComponentSetLineSite nextKeywords;
	}

	internal sealed class ComponentTableLineSite
	{
		/// <summary>
		/// This mutable Assembly reference starts as null and, unlike the readonly holders around
		/// it, can be reassigned by any code in the assembly.
		/// </summary>
		internal static Assembly nextKeywords;
	}

	internal sealed class ConditionCollectionLineSite
	{
		protected internal static readonly ConditionCollectionLineSite nextKeywords;
	}

	internal sealed class ConditionLoaderEditorInvoker
	{
		protected internal static readonly ConditionLoaderEditorInvoker nextKeywords;
	}

	internal sealed class ConditionResolverLineSite
	{
		protected internal static readonly ConditionResolverLineSite nextKeywords;
	}

	internal sealed class ConditionTreeLineSite
	{
		protected internal static readonly ConditionTreeLineSite nextKeywords;
	}

	internal sealed class ConditionTypeEditorInvoker
	{
		protected internal static readonly ConditionTypeEditorInvoker nextKeywords;
	}

	internal sealed class ConfigEditorLineSite
	{
		/// <summary>
		/// The type comes from the CytaTro.Server.DraroTec namespace imported above. Every caller
		/// sees the same single instance until the field is reassigned.
		/// </summary>
		internal static DraroTecSingleResponse nextKeywords;
	}

	internal sealed class ConfigScopeEditorInvoker
	{
		protected internal static readonly ConfigScopeEditorInvoker nextKeywords;
	}

	internal sealed class ConnectionAttributeLineSite
	{
		internal static DockingPaneTypeEditorInvoker nextKeywords;
	}

	internal sealed class ConnectionCollectionEditorInvoker
	{
		protected internal static readonly ConnectionCollectionEditorInvoker nextKeywords;
	}

	internal sealed class ConnectionDictionaryEditorInvoker
	{
		protected internal static readonly ConnectionDictionaryEditorInvoker nextKeywords;
	}

	internal sealed class ConnectionManagerEditorInvoker
	{
		internal static readonly ConnectionManagerEditorInvoker nextKeywords;
	}

	internal sealed class ConnectionSerializerEditorInvoker
	{
		internal static readonly ConnectionSerializerEditorInvoker nextKeywords;
	}

	internal sealed class ConnectionServiceEditorInvoker
	{
		protected internal static readonly ConnectionServiceEditorInvoker nextKeywords;
	}

	internal sealed class ConnectionStreamEditorInvoker
	{
		internal static readonly ConnectionStreamEditorInvoker nextKeywords;
	}

	internal sealed class ContextCollectionLineSite
	{
		protected internal static readonly ContextCollectionLineSite nextKeywords;
	}

	internal sealed class ContextFactoryLineSite
	{
		protected internal static readonly ContextFactoryLineSite nextKeywords;
	}

	internal sealed class ContextServiceEditorInvoker
	{
		protected internal static readonly ContextServiceEditorInvoker nextKeywords;
	}

	internal sealed class ContextSiteLineSite
	{
		/// <summary>
		/// A searcher keeps its query and scope as settable properties. A change made through this
		/// shared field affects every later Get made through it by any other caller.
		/// </summary>
		internal static ManagementObjectSearcher nextKeywords;
	}

	internal sealed class ContextStreamLineSite
	{
		protected internal static readonly ContextStreamLineSite nextKeywords;
	}

	internal sealed class ControlAttributeLineSite
	{
		protected internal static readonly ControlAttributeLineSite nextKeywords;
	}

	internal sealed class ControlContextEditorInvoker
	{
		protected internal static readonly ControlContextEditorInvoker nextKeywords;
	}

	/// <summary>
	/// This event-style delegate takes a sender and a ClientServiceEditorInvoker and returns
	/// nothing; DeviceTableLineSite casts objects to it. Invoking a null instance throws
	/// NullReferenceException. A combined delegate runs its targets in order and stops at the first
	/// one that throws.
	/// </summary>
	internal delegate void ControlEditorEditorInvoker(object sender, ClientServiceEditorInvoker e);

	internal sealed class ControlListLineSite
	{
		internal static readonly ControlListLineSite nextKeywords;
	}

	internal sealed class ControlLoaderLineSite
	{
		protected internal static readonly ControlLoaderLineSite nextKeywords;
	}

	internal sealed class ControlProviderLineSite
	{
		protected internal static readonly ControlProviderLineSite nextKeywords;
	}

	internal sealed class DatabaseCollectionLineSite
	{
		protected internal static readonly DatabaseCollectionLineSite nextKeywords;
	}

	internal sealed class DatabaseOptionsEditorInvoker
	{
		internal static readonly DatabaseOptionsEditorInvoker nextKeywords;
	}

	internal sealed class DatabaseQueueEditorInvoker
	{
		protected internal static readonly DatabaseQueueEditorInvoker nextKeywords;
	}

	internal sealed class DatabaseServiceLineSite
	{
		internal static readonly DatabaseServiceLineSite nextKeywords;
	}

	internal sealed class DatabaseSiteLineSite
	{
		protected internal static readonly DatabaseSiteLineSite nextKeywords;
	}

	internal sealed class DatabaseTypeEditorInvoker
	{
		protected internal static readonly DatabaseTypeEditorInvoker nextKeywords;
	}

	internal sealed class DeploymentConverterEditorInvoker
	{
		protected internal static readonly DeploymentConverterEditorInvoker nextKeywords;
	}

	internal sealed class DeploymentDictionaryEditorInvoker
	{
		protected internal static readonly DeploymentDictionaryEditorInvoker nextKeywords;
	}

	internal sealed class DeploymentProviderEditorInvoker
	{
		protected internal static readonly DeploymentProviderEditorInvoker nextKeywords;
	}

	internal sealed class DeploymentTokenLineSite
	{
		internal static readonly DeploymentTokenLineSite nextKeywords;
	}

	internal sealed class DeviceEditorInvoker
	{
		protected internal static readonly DeviceEditorInvoker nextKeywords;
	}

	internal sealed class DeviceFactoryLineSite
	{
		protected internal static readonly DeviceFactoryLineSite nextKeywords;
	}

	internal sealed class DeviceInfoLineSite
	{
		internal static readonly DeviceInfoLineSite nextKeywords;
	}

	internal sealed class DeviceSetEditorInvoker
	{
		protected internal static readonly DeviceSetEditorInvoker nextKeywords;
	}

	internal sealed class DeviceTreeEditorInvoker
	{
		/// <summary>
		/// This class has two self-typed fields, each its own static slot, and both start as null
		/// independently. Their different modifiers give the same reach because the class is
		/// sealed.
		/// </summary>
		internal static readonly DeviceTreeEditorInvoker nextKeywords;

		protected internal static readonly DeviceTreeEditorInvoker childCategory;
	}

	internal sealed class DialogCollectionEditorInvoker
	{
		protected internal static readonly DialogCollectionEditorInvoker nextKeywords;
	}

	internal sealed class DialogEditorLineSite
	{
		protected internal static readonly DialogEditorLineSite nextKeywords;
	}

	/// <summary>
	/// This delegate has the same shape as ControlEditorEditorInvoker but takes an
	/// OptionsTableEditorInvoker argument, and FunctionDesignerLineSite casts to it. The two
	/// delegate types are distinct, so an instance of one cannot be cast to the other.
	/// </summary>
	internal delegate void DialogHelperEditorInvoker(object sender, OptionsTableEditorInvoker e);

	internal sealed class DirectoryAttributeLineSite
	{
		protected internal static readonly DirectoryAttributeLineSite nextKeywords;
	}

	internal sealed class DirectoryDictionaryLineSite
	{
		protected internal static readonly DirectoryDictionaryLineSite nextKeywords;
	}

	internal sealed class DirectorySetLineSite
	{
		protected internal static readonly DirectorySetLineSite nextKeywords;
	}

	internal sealed class DiskEditorEditorInvoker
	{
		internal static readonly DiskEditorEditorInvoker nextKeywords;
	}

	internal sealed class DiskFactoryLineSite
	{
		internal static readonly DiskFactoryLineSite nextKeywords;
	}

	internal sealed class DiskListLineSite
	{
		internal static readonly DiskListLineSite nextKeywords;
	}

	internal sealed class DiskQueueEditorInvoker
	{
		protected internal static readonly DiskQueueEditorInvoker nextKeywords;
	}

	internal sealed class DiskResolverLineSite
	{
		protected internal static readonly DiskResolverLineSite nextKeywords;
	}

	internal sealed class DiskSetEditorInvoker
	{
		protected internal static readonly DiskSetEditorInvoker nextKeywords;
	}

	internal sealed class DiskSettingsEditorInvoker
	{
		protected internal static readonly DiskSettingsEditorInvoker nextKeywords;
	}

	internal sealed class DockingPaneInfoLineSite
	{
		internal static readonly DockingPaneInfoLineSite nextKeywords;
	}

	/// <summary>
	/// A static class cannot be instantiated and holds only this constant. Public const values are
	/// copied into every compiled use site, including sites in other assemblies, so a changed text
	/// reaches them only after they are rebuilt.
	/// </summary>
	public static class DockingPaneInvokerEditorInvoker
	{
		/// <summary>
		/// Comparing this text with == or string.Equals is ordinal and case-sensitive, so a value
		/// that differs only in letter case does not match.
		/// </summary>
		public const string nextKeywords = "Microsoft Virtual Diskette Controller";
	}

	internal sealed class DockingPaneOptionsEditorInvoker
	{
		protected internal static readonly DockingPaneOptionsEditorInvoker nextKeywords;
	}

	internal sealed class DockingPaneSerializerLineSite
	{
		internal static readonly DockingPaneSerializerLineSite nextKeywords;
	}

	internal sealed class DockingPaneTableEditorInvoker
	{
		internal static readonly DockingPaneTableEditorInvoker nextKeywords;

		protected internal static readonly DockingPaneTableEditorInvoker childCategory;
	}

	internal sealed class DomainAttributeLineSite
	{
		protected internal static readonly DomainAttributeLineSite nextKeywords;
	}

	/// <summary>
	/// Holds thirteen uint constants, each of which, like the string constant above, is copied into
	/// every compiled use site.
	/// </summary>
	public static class DomainDesignerEditorInvoker
	{
		public const uint nextKeywords = 0u;

		/// <summary>
		/// 4096 is 0x1000, a single set bit at position 12.
		/// </summary>
		public const uint childCategory = 4096u;

		/// <summary>
		/// 32768 is 0x8000, bit 15. The constants after it count up by one to 32778 (0x800A), so
		/// each differs from this one only in its low four bits. 32768 is one more than
		/// short.MaxValue, so casting it to short gives -32768.
		/// </summary>
		public const uint wrapper = 32768u;

		public const uint nextNames = 32769u;

		public const uint handlerHandle = 32770u;

		public const uint idInstance = 32771u;

		public const uint captionCount = 32772u;

		public const uint childUrl = 32773u;

		public const uint lastId = 32774u;

		public const uint reasonID = 32775u;

		public const uint version = 32776u;

		public const uint generatorDisposed = 32777u;

		public const uint addressCache = 32778u;
	}

	internal sealed class DomainInfoEditorInvoker
	{
		protected internal static readonly DomainInfoEditorInvoker nextKeywords;
	}

	internal sealed class DomainListEditorInvoker
	{
		internal static readonly DomainListEditorInvoker nextKeywords;
	}

	internal sealed class DomainLoaderEditorInvoker
	{
		internal static readonly DomainLoaderEditorInvoker nextKeywords;
	}

	internal sealed class DomainOptionsLineSite
	{
		protected internal static readonly DomainOptionsLineSite nextKeywords;
	}

	internal sealed class DomainSetLineSite
	{
		internal static readonly DomainSetLineSite nextKeywords;
	}

	internal sealed class DomainSiteEditorInvoker
	{
		internal static readonly DomainSiteEditorInvoker nextKeywords;
	}

	internal sealed class DriveAttributeEditorInvoker
	{
		internal static readonly DriveAttributeEditorInvoker nextKeywords;
	}

	internal sealed class DriveManagerLineSite
	{
		protected internal static readonly DriveManagerLineSite nextKeywords;
	}

	internal sealed class DriveResolverLineSite
	{
		protected internal static readonly DriveResolverLineSite nextKeywords;
	}

	internal sealed class DriveScopeLineSite
	{
		internal static readonly DriveScopeLineSite nextKeywords;
	}

	internal sealed class DriveServiceEditorInvoker
	{
		internal static readonly DriveServiceEditorInvoker nextKeywords;
	}

	internal sealed class EditorEventArgsEditorInvoker
	{
		protected internal static readonly EditorEventArgsEditorInvoker nextKeywords;
	}

	internal sealed class EditorInvokerLineSite
	{
		protected internal static readonly EditorInvokerLineSite nextKeywords;
	}

	internal sealed class EditorListEditorInvoker
	{
		protected internal static readonly EditorListEditorInvoker nextKeywords;
	}

	internal sealed class EditorOptionsLineSite
	{
		internal static readonly EditorOptionsLineSite nextKeywords;
	}

	internal sealed class EditorSerializerEditorInvoker
	{
		internal static readonly EditorSerializerEditorInvoker nextKeywords;
	}

	internal sealed class EditorSiteEditorInvoker
	{
		protected internal static readonly EditorSiteEditorInvoker nextKeywords;
	}

	internal sealed class EditorTableLineSite
	{
		protected internal static readonly EditorTableLineSite nextKeywords;
	}

	internal sealed class EmulatorDesignerEditorInvoker
	{
		protected internal static readonly EmulatorDesignerEditorInvoker nextKeywords;
	}

	internal sealed class EmulatorEditorEditorInvoker
	{
		internal static readonly EmulatorEditorEditorInvoker nextKeywords;
	}

	internal sealed class EmulatorEventArgsLineSite
	{
		protected internal static readonly EmulatorEventArgsLineSite nextKeywords;
	}

	internal sealed class EmulatorFactoryEditorInvoker
	{
		protected internal static readonly EmulatorFactoryEditorInvoker nextKeywords;
	}

	internal sealed class EmulatorInvokerLineSite
	{
		/// <summary>
		/// ServerStackLineSite converts objects to this dictionary type with as. StackFrame does
		/// not override Equals or GetHashCode, so keys match by reference: two frames describing
		/// the same method are still different keys. Dictionary does not guard concurrent writes.
		/// </summary>
		internal static Dictionary<StackFrame, object[]> nextKeywords;
	}

	internal sealed class EmulatorListEditorInvoker
	{
		internal static readonly EmulatorListEditorInvoker nextKeywords;
	}

	internal sealed class EmulatorOptionsEditorInvoker
	{
		protected internal static readonly EmulatorOptionsEditorInvoker nextKeywords;
	}

	internal sealed class EmulatorScopeLineSite
	{
		/// <summary>
		/// Every caller that reads this field gets the same options instance, so changing one of
		/// its properties changes it for all later users.
		/// </summary>
		internal static EnumerationOptions nextKeywords;
	}

	internal sealed class EmulatorTreeLineSite
	{
		internal static readonly EmulatorTreeLineSite nextKeywords;
	}

	internal sealed class FileDictionaryLineSite
	{
		protected internal static readonly FileDictionaryLineSite nextKeywords;
	}

	internal sealed class FileQueueEditorInvoker
	{
		internal static readonly FileQueueEditorInvoker nextKeywords;
	}

	internal sealed class FileSiteLineSite
	{
		protected internal static readonly FileSiteLineSite nextKeywords;
	}

	internal sealed class FileTokenLineSite
	{
		internal static readonly FileTokenLineSite nextKeywords;
	}

	internal sealed class FileTreeEditorInvoker
	{
		protected internal static readonly FileTreeEditorInvoker nextKeywords;
	}

	internal sealed class FileTypeLineSite
	{
		/// <summary>
		/// As with the other self-typed holders, reading this field creates no instance. It only
		/// triggers the type's static initialization, which for these classes assigns nothing.
		/// </summary>
		protected internal static readonly FileTypeLineSite nextKeywords;
	}
}
