/*
 * Reads instances through a CimSession and turns their properties into list entries and display
 * text. Both public IncreaseReference overloads follow the same path. Each picks one of two scope
 * strings by comparing ListSymbol(data) with a constant, joins that scope with a value taken from
 * the request, opens a CimSession from the request, runs a query and walks the returned
 * CimInstance sequence. The first overload appends HyperVInstanceEntry objects to a list held by
 * the HyperVData and returns a running count. The second builds and returns a new
 * VM_SummaryInformation list. Private helpers read properties, map numeric codes to text from the
 * WindowSerializerFileToken string table, and convert property values to DateTime.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Microsoft.Management.Infrastructure;
using CytaTro.Server.DraroTec;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary>
    /// Holds no instance state. Each method except PropertyValue and EscapeWql passes the caught
    /// exception and all of its locals to a ProcessLoaderFileToken method, then rethrows with
    /// `throw;`, so callers still see the original exception and stack.
    /// </summary>
    internal sealed class XmlFileManagerFileToken
    {
        public XmlFileManagerFileToken() { }
        /// <summary>
        /// Scope text used when ListSymbol(data) does not match the constant; it is loaded once,
        /// when the type initializes, like the other static strings.
        /// </summary>
        private static readonly string legacyScope = WindowSerializerFileToken.IncreaseReference(4779);
        /// <summary>
        /// Scope text chosen when ListSymbol(data), cast to int, equals the constant from
        /// ConditionResolverFileToken; both public methods apply the same test.
        /// </summary>
        private static readonly string currentScope = WindowSerializerFileToken.IncreaseReference(4830);
        /// <summary>
        /// Query run by the counting overload; it takes no filter text, so filtering there happens
        /// in the loop against each instance's element name.
        /// </summary>
        private static readonly string countQuery = WindowSerializerFileToken.IncreaseReference(4887);
        /// <summary>
        /// Base query for the summary overload; when a filter is given, an escaped clause is
        /// appended to a local copy, so this field is never changed.
        /// </summary>
        private static readonly string summaryQuery = WindowSerializerFileToken.IncreaseReference(5261);
        private static readonly string spareQuery = WindowSerializerFileToken.IncreaseReference(5745);

        /// <summary>
        /// Every property read in this class goes through this chain of three calls on the instance
        /// and the property name. Callers usually invoke it twice for the same name: once to test
        /// for null and once to take the value. A property that is missing or fails here therefore
        /// throws from the caller's expression.
        /// </summary>
        private static object PropertyValue(CimInstance instance, string name)
        {
            return ConnectionListFileToken.IncreaseReference(AssistantQueueFileToken.IncreaseReference(FormTypeFileToken.IncreaseReference(instance), name));
        }

        /// <summary>
        /// Prefixes backslash, single quote and double quote with a backslash so the value can be
        /// placed inside quoted query text. For example, a'b becomes a\'b and c:\x becomes c:\\x.
        /// </summary>
        private static string EscapeWql(string value)
        {
            // A null value is returned unchanged, so the caller's formatting step receives null
            // rather than an empty string.
            if (value == null)
                return value;
            // Backslashes must be doubled first. If quotes were escaped first, the backslash added
            // before each quote would then be doubled too, turning ' into \\' and ending the
            // quoted string early.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
        }

        /// <summary>
        /// 计算出该服务器上虚拟机的数量，并把虚拟机信息加入到数据中。如果filter不为空，则只查找这个虚拟机的信息。
        /// </summary>
        public static int IncreaseReference(HyperVData data, DraroTecRequest request, string filter, int maxCount)
        {
            string scope = null;
            CimSession cimSession = null;
            IEnumerable<CimInstance> instances = null;
            int takenCount = 0;
            int count = 0;
            string elementName = null;
            IEnumerator<CimInstance> enumerator = null;
            CimInstance instance = null;
            string path = null;
            string instanceName = null;
            string stateText = null;
            ushort state = 0;
            string healthText = null;
            string operationalStatus = null;
            string upTime = null;
            DateTime? lastEnd = null;
            DateTime? currentStart = null;
            DateTime? downTime = null;
            int? numericValue = null;
            List<string> iPAddresses = null;
            List<string> networkBandwidths = null;
            bool skip = false;
            bool reachedMax = false;
            bool sameAsName = false;
            bool filteredOut = false;
            TimeSpan upTimeSpan = TimeSpan.Zero;
            DateTime? emptyDate = null;
            bool noNumber = false;
            int result = 0;
            try
            {
                // The scope is the table text chosen by the ListSymbol test, combined with a
                // request-specific value by AssemblyInvokerFileToken. The summary overload repeats
                // this exact test at its own scope line, so the two overloads always query the
                // same scope for the same data and request.
                scope = AssemblyInvokerFileToken.IncreaseReference(((int)PcitureTokenFileToken.ListSymbol(data) == ConditionResolverFileToken.IncreaseReference(328)) ? XmlFileManagerFileToken.currentScope : XmlFileManagerFileToken.legacyScope, BookmarkInvokerFileToken.IncreaseReference(request));
                // The session comes from the request rather than being created here, and this
                // method does not dispose it.
                cimSession = DriveTableFileToken.IncreaseReference(request);

                // The returned sequence is walked only once, through the enumerator taken below,
                // which the finally block releases even when the loop ends with break or an
                // exception.
                instances = ConfigResolverFileToken.IncreaseReference(cimSession, scope, XmlFileManagerFileToken.countQuery);
                // takenCount counts only the entries actually appended and is compared against
                // maxCount. count also grows for instances skipped by the request offset, and that
                // total is the return value.
                takenCount = ConditionResolverFileToken.IncreaseReference(332);
                count = ConditionResolverFileToken.IncreaseReference(336);
                elementName = string.Empty;
                enumerator = RegistryManagerFileToken.IncreaseReference(instances);
                try
                {
                    // Instances go through four gates in order: the request offset, the maxCount
                    // limit, the element-name-equals-name check and the filter. Only an instance
                    // that passes all four is read fully and appended.
                    while (ConditionSetFileToken.IncreaseReference(enumerator))
                    {
                        instance = PaneServiceFileToken.IncreaseReference(enumerator);
                        int reduce;
                        // When the request's ClientCollectionFileToken value is nonzero, it acts
                        // as a skip threshold. Instances are passed over while count is still
                        // below it, and each one advances count without being read. When the value
                        // is zero, whether to skip comes from a constant instead.
                        if (ClientCollectionFileToken.IncreaseReference(request) != 0L)
                            reduce = (count < ClientCollectionFileToken.IncreaseReference(request)) ? 1 : 0;
                        else
                            reduce = ConditionResolverFileToken.IncreaseReference(340);
                        skip = reduce != 0;

                        // Skipped instances advance count but not takenCount, so they do not use
                        // up any of the maxCount allowance.
                        if (skip)
                            count += ConditionResolverFileToken.IncreaseReference(344);
                        else
                        {
                            // maxCount of zero takes its result straight from a constant.
                            // Otherwise the result depends on whether takenCount is still below
                            // maxCount, so the loop can stop before reading the instance that
                            // would exceed the limit.
                            reachedMax = (maxCount == 0 ? ConditionResolverFileToken.IncreaseReference(352) : (((takenCount < maxCount ? 1 : 0) == ConditionResolverFileToken.IncreaseReference(348)) ? 1 : 0)) != 0;
                            if (reachedMax)
                                break;

                            path = ViewEditorFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2344)));

                            // A null property yields an empty elementName rather than null, so the
                            // later name comparison and filter comparison always receive a string.
                            elementName = PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2359)) == null ? string.Empty : ToolboxSetFileToken.IncreaseReference(FileSettingsFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2359))));

                            // An instance whose element name equals its own property 652 is
                            // dropped with continue. Neither count nor takenCount changes, so such
                            // instances are neither returned in the count nor charged against
                            // maxCount.
                            sameAsName = PartitionTableFileToken.IncreaseReference(elementName, FileSettingsFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(652))));
                            if (sameAsName)
                                continue;

                            // If the ContextStreamFileToken test on filter holds, the outcome is a
                            // constant. Otherwise the filter, after ToolboxSetFileToken, is
                            // compared with elementName using a StringComparison mode that is
                            // itself read from ConditionResolverFileToken. Instances that are
                            // filtered out, like name-matched ones, change no counters.
                            filteredOut = (ContextStreamFileToken.IncreaseReference(filter) ? ConditionResolverFileToken.IncreaseReference(364) : (((SelectionConverterFileToken.IncreaseReference(ToolboxSetFileToken.IncreaseReference(filter), elementName, (StringComparison)ConditionResolverFileToken.IncreaseReference(356)) ? 1 : 0) == ConditionResolverFileToken.IncreaseReference(360)) ? 1 : 0)) != 0;
                            if (filteredOut)
                                continue;

                            instanceName = FileSettingsFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(652)));

                            // The same property is read twice: once mapped to text by
                            // GetStateText, and once below as the raw ushort. The entry therefore
                            // carries both forms.
                            stateText = GetStateText(PaneManagerFileToken.IncreaseReference(FileSettingsFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2368)))));

                            state = PaneManagerFileToken.IncreaseReference(FileSettingsFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2368))));

                            // Health and operational status go through separate mappers.
                            // GetOperationalStatusText takes the whole ushort array, because it
                            // may combine a primary and a secondary code.
                            healthText = GetHealthText(PaneManagerFileToken.IncreaseReference(FileSettingsFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2393)))));

                            operationalStatus = GetOperationalStatusText(SolutionSetEditorTable.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2416))));

                            // A missing property and a zero value both leave upTime as an empty
                            // string, so a zero duration is never shown as a formatted zero span.
                            if (PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2451)) != null && MenuItemTypeFileToken.IncreaseReference(FileSettingsFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2451)))) != 0ul)
                            {
                                // The numeric value becomes a TimeSpan through
                                // ResourceDesignerFileToken. It is then formatted with a format
                                // string from the table, the span being passed by ref.
                                upTimeSpan = ResourceDesignerFileToken.IncreaseReference(MenuItemTypeFileToken.IncreaseReference(FileSettingsFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2451)))));
                                upTime = FunctionSiteFileToken.IncreaseReference(ref upTimeSpan, WindowSerializerFileToken.IncreaseReference(2492));
                            }
                            else
                                upTime = string.Empty;

                            // emptyDate is declared null and never assigned, so a missing property
                            // gives a null date here. A present property goes through ToDateTime,
                            // which returns DateTime.MinValue for its own empty cases. The two
                            // cases reach the entry as different values.
                            lastEnd = (PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2519)) != null) ?
                                new DateTime?(ToDateTime(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2519)))) :
                                emptyDate;

                            currentStart = (PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2562)) != null) ?
                                new DateTime?(ToDateTime(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2562)))) :
                                emptyDate;

                            downTime = (PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2621)) != null) ?
                                new DateTime?(ToDateTime(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2621)))) :
                                emptyDate;

                            // A null property takes its result from one constant. Otherwise the
                            // value, read as an unsigned number and cast to long, is compared with
                            // another constant. When noNumber holds, numericValue stays null;
                            // otherwise the property is parsed again as an int.
                            noNumber = (PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2644)) == null ? ConditionResolverFileToken.IncreaseReference(372) : (((long)MenuItemTypeFileToken.IncreaseReference(FileSettingsFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2644)))) == ConditionResolverFileToken.IncreaseReference(368)) ? 1 : 0)) != 0;
                            if (noNumber)
                                numericValue = null;
                            else
                                numericValue = PcitureSettingsFileToken.IncreaseReference(FileSettingsFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2644))));

                            iPAddresses = new List<string>();

                            networkBandwidths = new List<string>();

                            // Entries are appended to the list owned by data, so results pile up
                            // across calls that share the same HyperVData. Nothing here clears
                            // that list first.
                            List<HyperVInstanceEntry> entries = MemoryContextFileToken.IncreaseReference(data);
                            // A fresh entry is created per instance and filled through one setter
                            // per field before it is added. Each field therefore comes from the
                            // current instance, never from a previous one.
                            HyperVInstanceEntry entry = ResourceLoaderFileToken.IncreaseReference();

                            PaneEventArgsFileToken.IncreaseReference(entry, instanceName);
                            DeviceEventArgsFileToken.IncreaseReference(entry, stateText);
                            ActionQueueFileToken.IncreaseReference(entry, state);
                            PackageTableFileToken.IncreaseReference(entry, healthText);
                            BuilderProviderFileToken.IncreaseReference(entry, operationalStatus);
                            StreamQueueFileToken.IncreaseReference(entry, upTime);
                            GroupLoaderFileToken.IncreaseReference(entry, lastEnd);
                            DockingPaneScopeFileToken.IncreaseReference(entry, currentStart);
                            XmlFileConverterFileToken.IncreaseReference(entry, downTime);
                            ActivitySiteFileToken.IncreaseReference(entry, numericValue);
                            DialogTypeFileToken.IncreaseReference(entry, elementName);

                            MenuSetFileToken.IncreaseReference(entries, entry);

                            // Only here, for an instance actually appended, do count and
                            // takenCount advance together; count may grow by a constant step while
                            // takenCount grows by exactly one.
                            count += ConditionResolverFileToken.IncreaseReference(376);
                            takenCount++;
                        }
                    }
                }
                finally
                {
                    // Releasing the enumerator here runs on normal completion, on the maxCount
                    // break and on exceptions, so the CIM result sequence is not left open on any
                    // path.
                    if (enumerator != null)
                        MemoryFactoryFileToken.IncreaseReference(enumerator);
                }

                // The result is count, not the number of entries added: it also includes instances
                // passed over by the request offset.
                result = count;
                return result;
            }
            catch (Exception exception)
            {
                // Every local, including partly filled ones such as the current instance and
                // enumerator, goes to the logger before the rethrow, so one failing property read
                // aborts the whole call.
                ProcessLoaderFileToken.IncreaseReference(exception, new object[] { data, request, filter, maxCount, scope, cimSession, instances, takenCount, count, elementName, enumerator, instance, path, instanceName, stateText, state, healthText, operationalStatus, upTime, lastEnd, currentStart, downTime, numericValue, iPAddresses, networkBandwidths, skip, reachedMax, sameAsName, filteredOut, upTimeSpan, emptyDate, noNumber, result }); throw;
            }
        }

        /// <summary>
        /// Unlike the counting overload, a property that fails to read does not abort the call.
        /// Each field has its own try/catch and falls back to a default assigned just before it, so
        /// every instance the query returns yields one entry.
        /// </summary>
        public static List<VM_SummaryInformation> IncreaseReference(HyperVData data, DraroTecRequest request, string filter)
        {
            string query = null;
            List<VM_SummaryInformation> summaryInformations = null;
            string scope = null;
            CimSession cimSession = null;
            IEnumerable<CimInstance> instances = null;
            bool hasFilter = false;
            IEnumerator<CimInstance> enumerator = null;
            CimInstance instance = null;
            string summaryText = null;
            DateTime? creationTime = null;
            string instanceName = null;
            string elementName = null;
            string computerName = null;
            string notes = null;
            ushort state = 0;
            ushort[] status = null;
            string version = null;
            int numberValue = 0;
            bool flagValue = false;
            long memoryAmount = 0;
            long percentage = 0;
            VM_SummaryInformation entry = null;
            string rawText = null;
            DateTime? emptyDate = null;
            long value = 0;
            bool hasValue = false;
            List<VM_SummaryInformation> result = null;
            try
            {
                // query starts as the static base text and is only extended locally, so repeated
                // calls with different filters do not affect each other.
                query = summaryQuery;

                summaryInformations = ContextInfoFileToken.IncreaseReference();

                // The filter clause is added only when the ContextStreamFileToken test on the
                // filter matches a constant. The filter then goes through EscapeWql before it is
                // formatted into the clause and concatenated, so quote characters in the filter
                // cannot close the quoted text early.
                hasFilter = (ContextStreamFileToken.IncreaseReference(filter) ? 1 : 0) == ConditionResolverFileToken.IncreaseReference(672);
                if (hasFilter)
                    query = NetworkDictionaryFileToken.IncreaseReference(query, AssemblyInvokerFileToken.IncreaseReference(WindowSerializerFileToken.IncreaseReference(2663), EscapeWql(filter)));

                // Same scope choice as the counting overload: the current or legacy scope, chosen
                // by ListSymbol(data) and joined with the request value.
                scope = AssemblyInvokerFileToken.IncreaseReference(((int)PcitureTokenFileToken.ListSymbol(data) == ConditionResolverFileToken.IncreaseReference(676)) ? XmlFileManagerFileToken.currentScope : XmlFileManagerFileToken.legacyScope, BookmarkInvokerFileToken.IncreaseReference(request));

                cimSession = DriveTableFileToken.IncreaseReference(request);

                instances = ConfigResolverFileToken.IncreaseReference(cimSession, scope, query);

                // An empty result produces an empty list rather than null, because
                // summaryInformations is created before the query runs.
                enumerator = RegistryManagerFileToken.IncreaseReference(instances);
                try
                {
                    while (ConditionSetFileToken.IncreaseReference(enumerator))
                    {
                        instance = PaneServiceFileToken.IncreaseReference(enumerator);

                        #region 获得各项信息

                        // Every field below follows the same pattern: assign the default first,
                        // then try to overwrite it. A throw anywhere inside the try therefore
                        // leaves the default, not a value left over from the previous instance.
                        summaryText = "";
                        try
                        {
                            rawText = PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2730)) == null ? string.Empty : ToolboxSetFileToken.IncreaseReference(FileSettingsFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2730))));
                            // The raw text has one table-defined substring removed. It is then
                            // split on a one-character separator array, and a single element is
                            // kept by index. If the split yields too few parts, the index throws
                            // and summaryText stays empty.
                            rawText = ProjectFileToken.IncreaseReference(rawText, WindowSerializerFileToken.IncreaseReference(2751), "");
                            char[] separators = DriveListEditorTable.IncreaseReference(ConditionResolverFileToken.IncreaseReference(680));
                            // The separator array is created with a size from a constant and then
                            // has one slot set, so the split uses exactly the separators placed in
                            // that array.
                            separators[ConditionResolverFileToken.IncreaseReference(684)] = (char)ConditionResolverFileToken.IncreaseReference(688);
                            summaryText = DeviceContextFileToken.IncreaseReference(rawText, separators)[ConditionResolverFileToken.IncreaseReference(692)];
                        }
                        catch (Exception)
                        {

                        }

                        creationTime = null;
                        try
                        {
                            // A null property leaves creationTime null through emptyDate, which is
                            // never assigned. A value that ToDateTime cannot convert is caught
                            // here, so creationTime stays null instead of failing the call.
                            creationTime = (PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2772)) != null) ?
                                         new DateTime?(ToDateTime(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2772)))) :
                                         emptyDate;
                        }
                        catch (Exception)
                        {

                        }

                        instanceName = "";
                        try
                        {
                            instanceName = PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2797)) == null ? string.Empty : ToolboxSetFileToken.IncreaseReference(FileSettingsFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2797))));
                        }
                        catch (Exception)
                        {

                        }

                        elementName = "";
                        try
                        {
                            elementName = PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2812)) == null ? string.Empty : ToolboxSetFileToken.IncreaseReference(FileSettingsFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2812))));
                        }
                        catch (Exception)
                        {

                        }

                        computerName = "";
                        try
                        {
                            // The full text is split on a one-character separator and one element
                            // is kept by index. A missing property gives an empty string, and a
                            // split with too few parts is caught and leaves the empty default.
                            if (PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2853)) != null)
                            {
                                string fullName = FileSettingsFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2853)));
                                char[] separators = DriveListEditorTable.IncreaseReference(ConditionResolverFileToken.IncreaseReference(696));
                                separators[ConditionResolverFileToken.IncreaseReference(700)] = (char)ConditionResolverFileToken.IncreaseReference(704);
                                computerName = DeviceContextFileToken.IncreaseReference(fullName, separators)[ConditionResolverFileToken.IncreaseReference(708)];
                            }
                            else
                                computerName = string.Empty;
                        }
                        catch (Exception)
                        {

                        }

                        notes = "";
                        try
                        {
                            // The property's text has one table substring replaced with another
                            // before it is stored.
                            notes = ProjectFileToken.IncreaseReference(ViewEditorFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2894))), WindowSerializerFileToken.IncreaseReference(2905), WindowSerializerFileToken.IncreaseReference(2910));
                        }
                        catch (Exception)
                        {

                        }

                        state = (ushort)ConditionResolverFileToken.IncreaseReference(712);
                        try
                        {
                            // The default state comes from a constant cast to ushort. It is kept
                            // if the property is missing or cannot be converted.
                            state = PaneManagerFileToken.IncreaseReference(FileSettingsFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2915))));
                        }
                        catch (Exception)
                        {

                        }

                        // The default for the status array is the static
                        // RegistryTypeEditorTable.reason value. That same value is stored when the
                        // property read fails.
                        status = RegistryTypeEditorTable.reason;
                        try
                        {
                            status = SolutionSetEditorTable.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2942)));
                        }
                        catch (Exception)
                        {

                        }

                        version = "";
                        try
                        {
                            // The property text is parsed as an int and mapped by GetVersionText.
                            // If parsing or mapping throws, the fallback below stores the raw
                            // property text instead.
                            version = GetVersionText(PcitureSettingsFileToken.IncreaseReference(ViewEditorFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2983)))));
                        }
                        catch (Exception)
                        {

                            // This fallback sits in the catch block itself, so an exception thrown
                            // here is not caught locally. It reaches the outer handler and ends
                            // the whole call.
                            version = ViewEditorFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(2983)));
                        }

                        numberValue = ConditionResolverFileToken.IncreaseReference(716);
                        try
                        {
                            numberValue = PcitureSettingsFileToken.IncreaseReference(ViewEditorFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(3002))));
                        }
                        catch (Exception)
                        {

                        }

                        // The flag's default is a constant turned into a bool by comparing it with
                        // zero. The property is converted through SolutionTreeFileToken, and a
                        // failed conversion keeps that default.
                        flagValue = ConditionResolverFileToken.IncreaseReference(720) != 0;
                        try
                        {
                            flagValue = SolutionTreeFileToken.IncreaseReference(ViewEditorFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(3045))));
                        }
                        catch (Exception)
                        {

                        }

                        memoryAmount = ConditionResolverFileToken.IncreaseReference(724);
                        try
                        {
                            // memoryAmount must be read before percentage, because the percentage
                            // formula uses it. If this read fails, the formula works on the
                            // constant default instead.
                            memoryAmount = MenuServiceFileToken.IncreaseReference(ViewEditorFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(3102))));
                        }
                        catch (Exception)
                        {

                        }

                        // percentage is reset on every instance before its try. value and hasValue
                        // are not reset, but they are only used inside the same try after value is
                        // parsed.
                        percentage = ConditionResolverFileToken.IncreaseReference(728);
                        try
                        {
                            value = PcitureSettingsFileToken.IncreaseReference(ViewEditorFileToken.IncreaseReference(PropertyValue(instance, WindowSerializerFileToken.IncreaseReference(3125))));
                            // percentage is computed only when the comparison of value with one
                            // constant matches another. Otherwise it keeps its default.
                            hasValue = (value == ConditionResolverFileToken.IncreaseReference(732) ? 1 : 0) == ConditionResolverFileToken.IncreaseReference(736);

                            if (hasValue)
                                percentage = memoryAmount * (ConditionResolverFileToken.IncreaseReference(740) - value) / ConditionResolverFileToken.IncreaseReference(744);
                        }
                        catch (Exception)
                        {

                        }

                        #endregion

                        // The new entry receives all thirteen values gathered above through one
                        // setter each. Fields whose reads failed get their defaults, never a
                        // previous instance's data.
                        VM_SummaryInformation newEntry = ContextDesignerFileToken.IncreaseReference();

                        PageHelperFileToken.IncreaseReference(newEntry, summaryText);
                        TemplateContextFileToken.IncreaseReference(newEntry, creationTime);
                        DatabaseLoaderFileToken.IncreaseReference(newEntry, instanceName);
                        DialogResolverFileToken.IncreaseReference(newEntry, elementName);
                        TextFileFileToken.IncreaseReference(newEntry, computerName);
                        PcitureTableFileToken.IncreaseReference(newEntry, notes);
                        SymbolResolverFileToken.IncreaseReference(newEntry, state);
                        ProcessProviderFileToken.IncreaseReference(newEntry, status);
                        ContextQueueFileToken.IncreaseReference(newEntry, version);
                        AddinTokenFileToken.IncreaseReference(newEntry, percentage);
                        PartitionTypeFileToken.IncreaseReference(newEntry, numberValue);
                        FunctionOptionsFileToken.IncreaseReference(newEntry, memoryAmount);
                        FormHelperFileToken.IncreaseReference(newEntry, flagValue);

                        entry = newEntry;

                        // Entries are added in the order the query returns instances; no sorting
                        // or de-duplication happens here.
                        DatabaseTokenFileToken.IncreaseReference(summaryInformations, entry);
                    }
                }
                finally
                {
                    // As in the counting overload, the enumerator is released in finally, whether
                    // the loop finishes or the version fallback throws.
                    if (enumerator != null)
                        MemoryFactoryFileToken.IncreaseReference(enumerator);
                }

                result = summaryInformations;
                return result;
            }
            catch (Exception exception)
            {
                ProcessLoaderFileToken.IncreaseReference(exception, new object[] { data, request, filter, query, summaryInformations, scope, cimSession, instances, hasFilter, enumerator, instance, summaryText, creationTime, instanceName, elementName, computerName, notes, state, status, version, numberValue, flagValue, memoryAmount, percentage, entry, rawText, emptyDate, value, hasValue, result }); throw;
            }
        }

        /// <summary>
        /// The code is compared in turn with four constants, and the first match picks its text.
        /// Any other code, including a negative one, gets table entry 3266, the same text
        /// GetStateText uses for state 0.
        /// </summary>
        private static string GetVersionText(int code)
        {
            int value = 0;
            string text = null;
            try
            {
                value = code;
                if (value == ConditionResolverFileToken.IncreaseReference(1092))
                    text = WindowSerializerFileToken.IncreaseReference(3156);
                else if (value == ConditionResolverFileToken.IncreaseReference(1096))
                    text = WindowSerializerFileToken.IncreaseReference(3169);
                else if (value == ConditionResolverFileToken.IncreaseReference(1100))
                    text = WindowSerializerFileToken.IncreaseReference(3188);
                else if (value == ConditionResolverFileToken.IncreaseReference(1104))
                    text = WindowSerializerFileToken.IncreaseReference(3219);
                else
                    text = WindowSerializerFileToken.IncreaseReference(3266);
                return text;
            }
            catch (Exception exception)
            {
                ProcessLoaderFileToken.ListSymbol(exception, code, value, text); throw;
            }
        }

        /// <summary>
        /// Scans the list in order and returns the first entry whose NodeResolverFileToken value
        /// matches name under the PartitionTableFileToken comparison; later duplicates are ignored.
        /// </summary>
        private static VM_SummaryInformation FindByName(List<VM_SummaryInformation> informations, string name)
        {
            // List<T>.Enumerator is a mutable struct. It is advanced and read through ref
            // parameters so every step acts on this one local, and Dispose is called on the same
            // local in finally.
            List<VM_SummaryInformation>.Enumerator enumerator = default(List<VM_SummaryInformation>.Enumerator);
            VM_SummaryInformation information = null;
            bool found = false;
            VM_SummaryInformation result = null;
            try
            {
                enumerator = ProcessDictionaryFileToken.IncreaseReference(informations);
                try
                {
                    while (PaneTreeFileToken.IncreaseReference(ref enumerator))
                    {
                        information = OptionsServiceFileToken.IncreaseReference(ref enumerator);
                        found = PartitionTableFileToken.IncreaseReference(NodeResolverFileToken.IncreaseReference(information), name);
                        if (found)
                        {
                            result = information;
                            break;
                        }
                    }
                }
                finally
                {
                    enumerator.Dispose();
                }
                // When no entry matches, including for an empty list, the result is the static
                // DeploymentOptionsEditorTable.reason value rather than an entry.
                if (!found)
                    result = DeploymentOptionsEditorTable.reason;
                return result;
            }
            catch (Exception exception)
            {
                ProcessLoaderFileToken.InsertPage(exception, informations, name, enumerator, information, found, result); throw;
            }
        }

        /// <summary>
        /// Always returns an empty string; the catch passes this instance to the logger, which is
        /// why the method is not static.
        /// </summary>
        private string GetText()
        {
            string result = null;
            try
            {
                result = "";
                return result;
            }
            catch (Exception exception)
            {
                ProcessLoaderFileToken.QuoteAspect(exception, this, result); throw;
            }
        }

        /// <summary>
        /// Codes 0 through 10 map straight to table texts. Any other code is shifted down by a
        /// constant and matched again.
        /// </summary>
        private static string GetStateText(ushort value)
        {
            string status = null;
            ushort state = 0;
            string result = null;
            try
            {
                status = string.Empty;

                state = value;

                switch (state)
                {
                    // Code 0 shares table entry 3266 with the fallback of GetVersionText.
                    case 0:
                        status = WindowSerializerFileToken.IncreaseReference(3266);
                        break;
                    case 1:
                        status = WindowSerializerFileToken.IncreaseReference(4011);
                        break;
                    case 2:
                        status = WindowSerializerFileToken.IncreaseReference(4022);
                        break;
                    case 3:
                        status = WindowSerializerFileToken.IncreaseReference(4037);
                        break;
                    case 4:
                        status = WindowSerializerFileToken.IncreaseReference(4044);
                        break;
                    case 5:
                        status = WindowSerializerFileToken.IncreaseReference(4071);
                        break;
                    case 6:
                        status = WindowSerializerFileToken.IncreaseReference(4100);
                        break;
                    case 7:
                        status = WindowSerializerFileToken.IncreaseReference(4111);
                        break;
                    case 8:
                        status = WindowSerializerFileToken.IncreaseReference(4126);
                        break;
                    case 9:
                        status = WindowSerializerFileToken.IncreaseReference(4143);
                        break;
                    case 10:
                        status = WindowSerializerFileToken.IncreaseReference(4156);
                        break;
                    default:
                        // The ushort is promoted to int before the subtraction, so codes below the
                        // base give a negative offset and fall to the inner default instead of
                        // wrapping around.
                        switch (state - ConditionResolverFileToken.IncreaseReference(1680))
                        {
                            // Offsets 0 and 2 reuse the texts for direct codes 9 and 10. Offsets 4
                            // and 7 have no case and, like any other unmatched offset, go to the
                            // default.
                            case 0:
                                status = WindowSerializerFileToken.IncreaseReference(4143);
                                break;
                            case 1:
                                status = WindowSerializerFileToken.IncreaseReference(4173);
                                break;
                            case 2:
                                status = WindowSerializerFileToken.IncreaseReference(4156);
                                break;
                            case 3:
                                status = WindowSerializerFileToken.IncreaseReference(4192);
                                break;
                            case 5:
                                status = WindowSerializerFileToken.IncreaseReference(4217);
                                break;
                            case 6:
                                status = WindowSerializerFileToken.IncreaseReference(4230);
                                break;
                            case 8:
                                status = WindowSerializerFileToken.IncreaseReference(4247);
                                break;
                            case 9:
                                status = WindowSerializerFileToken.IncreaseReference(4262);
                                break;
                            default:
                                // Unmatched codes get text built from the numeric value itself by
                                // BitmapSetFileToken, so a code is never turned into an empty
                                // string.
                                status = BitmapSetFileToken.IncreaseReference(ref value);
                                break;
                        }
                        break;
                }

                result = status;
                return result;
            }
            catch (Exception exception)
            {
                ProcessLoaderFileToken.Reduce(exception, value, status, state, result); throw;
            }
        }

        /// <summary>
        /// Three codes, each compared with a constant, map to fixed texts; any other code becomes
        /// text made from the number itself, as in GetStateText.
        /// </summary>
        private static string GetHealthText(ushort value)
        {
            string status = null;
            ushort state = 0;
            string result = null;
            try
            {
                status = "";
                state = value;
                if (state == ConditionResolverFileToken.IncreaseReference(1684))
                    status = WindowSerializerFileToken.IncreaseReference(4279);
                else if (state == ConditionResolverFileToken.IncreaseReference(1688))
                    status = WindowSerializerFileToken.IncreaseReference(4284);
                else if (state == ConditionResolverFileToken.IncreaseReference(1692))
                    status = WindowSerializerFileToken.IncreaseReference(4311);
                else
                    status = BitmapSetFileToken.IncreaseReference(ref value);

                result = status;
                return result;
            }
            catch (Exception exception)
            {
                ProcessLoaderFileToken.Reduce(exception, value, status, state, result); throw;
            }
        }

        /// <summary>
        /// Only the first element, and possibly one secondary element, are used. A null array
        /// throws at Length, and that exception is logged and rethrown like any other.
        /// </summary>
        private static string GetOperationalStatusText(ushort[] values)
        {
            string operatingStatus = null;
            bool isEmpty = false;
            string result = null;
            ushort state = 0;
            bool noSecondary = false;
            ushort secondary = 0;
            try
            {
                operatingStatus = string.Empty;

                // When the length equals the constant, the empty string is returned, and no
                // element is read.
                isEmpty = values.Length == ConditionResolverFileToken.IncreaseReference(1696);
                if (isEmpty)
                    result = operatingStatus;
                else
                {
                    state = values[ConditionResolverFileToken.IncreaseReference(1700)];
                    // Codes up to a limit are matched as offsets from a base, where only offsets
                    // 0, 1 and 3 have cases; codes above the limit are compared with two further
                    // constants. An unmatched primary code leaves the text empty, but a secondary
                    // code can still be appended.
                    if (state <= ConditionResolverFileToken.IncreaseReference(1704))
                    {
                        switch (state - ConditionResolverFileToken.IncreaseReference(1708))
                        {
                            case 0:
                                operatingStatus = WindowSerializerFileToken.IncreaseReference(4279);
                                break;
                            case 1:
                                operatingStatus = WindowSerializerFileToken.IncreaseReference(4344);
                                break;
                            case 3:
                                operatingStatus = WindowSerializerFileToken.IncreaseReference(4361);
                                break;
                            // Inside the offset switch, the default makes one more direct
                            // comparison before it gives up, so one code outside offsets 0, 1 and
                            // 3 still gets its own text.
                            default:
                                if (state == ConditionResolverFileToken.IncreaseReference(1712))
                                    operatingStatus = WindowSerializerFileToken.IncreaseReference(4398);
                                break;
                        }
                    }
                    else if (state == ConditionResolverFileToken.IncreaseReference(1716))
                        operatingStatus = WindowSerializerFileToken.IncreaseReference(4413);
                    else if (state == ConditionResolverFileToken.IncreaseReference(1720))
                        operatingStatus = WindowSerializerFileToken.IncreaseReference(4434);

                    // The secondary part is skipped when the array length matches one constant or
                    // the chosen element equals another. In that case the primary text alone is
                    // returned.
                    noSecondary = (values.Length == ConditionResolverFileToken.IncreaseReference(1724) ? ConditionResolverFileToken.IncreaseReference(1736) : (values[ConditionResolverFileToken.IncreaseReference(1728)] == ConditionResolverFileToken.IncreaseReference(1732) ? 1 : 0)) != 0;
                    if (noSecondary)
                        result = operatingStatus;
                    else
                    {
                        secondary = values[ConditionResolverFileToken.IncreaseReference(1740)];
                        // A secondary offset from 0 to 6 appends its own table text to the primary
                        // text; other offsets append nothing. An empty primary text therefore
                        // yields the secondary text alone.
                        switch (secondary - ConditionResolverFileToken.IncreaseReference(1744))
                        {
                            case 0:
                                operatingStatus = NetworkDictionaryFileToken.IncreaseReference(operatingStatus, WindowSerializerFileToken.IncreaseReference(4449));
                                break;
                            case 1:
                                operatingStatus = NetworkDictionaryFileToken.IncreaseReference(operatingStatus, WindowSerializerFileToken.IncreaseReference(4490));
                                break;
                            case 2:
                                operatingStatus = NetworkDictionaryFileToken.IncreaseReference(operatingStatus, WindowSerializerFileToken.IncreaseReference(4531));
                                break;
                            case 3:
                                operatingStatus = NetworkDictionaryFileToken.IncreaseReference(operatingStatus, WindowSerializerFileToken.IncreaseReference(4572));
                                break;
                            case 4:
                                operatingStatus = NetworkDictionaryFileToken.IncreaseReference(operatingStatus, WindowSerializerFileToken.IncreaseReference(4611));
                                break;
                            case 5:
                                operatingStatus = NetworkDictionaryFileToken.IncreaseReference(operatingStatus, WindowSerializerFileToken.IncreaseReference(4644));
                                break;
                            case 6:
                                operatingStatus = NetworkDictionaryFileToken.IncreaseReference(operatingStatus, WindowSerializerFileToken.IncreaseReference(4701));
                                break;
                            default:
                                break;
                        }
                        result = operatingStatus;
                    }
                }
                return result;
            }
            catch (Exception exception)
            {
                ProcessLoaderFileToken.ExitToolbox(exception, values, operatingStatus, isEmpty, result, state, noSecondary, secondary); throw;
            }
        }

        /// <summary>
        /// Returns DateTime.MinValue for the two empty cases and throws for values that cannot be
        /// unboxed. Callers that build HyperVInstanceEntry do not catch this, while the summary
        /// overload does.
        /// </summary>
        private static DateTime ToDateTime(object value)
        {
            DateTime? dateTime = null;
            bool isNull = false;
            DateTime result = default(DateTime);
            bool noValue = false;
            DateTime plain = default(DateTime);
            try
            {
                // The == here compares object references, so only the very object held in
                // FileTokenEditorTable.reason is treated as empty. Other instances with an equal
                // value go on to the conversion.
                isNull = value == FileTokenEditorTable.reason;
                if (isNull)
                    result = System.DateTime.MinValue;
                else
                {
                    // Casting object to DateTime? succeeds only for a boxed DateTime or null. Any
                    // other runtime type throws InvalidCastException, which is logged and
                    // rethrown.
                    dateTime = (DateTime?)DriveStackEditorTable.IncreaseReference(value);

                    // The nullable is tested through ConnectionLayoutFileToken by ref; when that
                    // test matches the constant, the result is DateTime.MinValue instead of
                    // reading the value.
                    noValue = (ConnectionLayoutFileToken.IncreaseReference(ref dateTime) ? 1 : 0) == ConditionResolverFileToken.IncreaseReference(1748);
                    if (noValue)
                        result = System.DateTime.MinValue;
                    else
                    {
                        plain = FileScopeFileToken.IncreaseReference(ref dateTime);
                        // The unwrapped DateTime goes through DockingPaneStreamFileToken, the same
                        // final conversion that ParseDmtfDateTime applies.
                        result = DockingPaneStreamFileToken.IncreaseReference(ref plain);
                    }
                }
                return result;
            }
            catch (Exception exception)
            {
                ProcessLoaderFileToken.InsertPage(exception, value, dateTime, isNull, result, noValue, plain); throw;
            }
        }

        /// <summary>
        /// Parses a fixed-length date-time string field by field. Each field that fails its check
        /// keeps a default, so a partly malformed string still yields a date, while null, empty or
        /// wrong-length input gives DateTime.MinValue.
        /// </summary>
        private static DateTime ParseDmtfDateTime(object value)
        {
            int year = 0;
            int month = 0;
            int day = 0;
            int hour = 0;
            int minute = 0;
            int second = 0;
            int millisecond = 0;
            DateTime dateTime = default(DateTime);
            DateTime now = default(DateTime);
            bool isNull = false;
            DateTime result = default(DateTime);
            string dmtf = null;
            string part = null;
            bool isEmpty = false;
            bool wrongLength = false;
            bool yearOk = false;
            bool monthOk = false;
            bool dayOk = false;
            bool hourOk = false;
            bool minuteOk = false;
            bool secondOk = false;
            bool millisecondOk = false;
            try
            {
                // The default year comes from the DateTime returned here, and the other six fields
                // default to constants. A string whose year field fails its check is therefore
                // dated in the year of that value.
                now = TreeNodeCollectionFileToken.IncreaseReference();
                year = ActivatorHelperFileToken.IncreaseReference(ref now);
                month = ConditionResolverFileToken.IncreaseReference(1752);
                day = ConditionResolverFileToken.IncreaseReference(1756);
                hour = ConditionResolverFileToken.IncreaseReference(1760);
                minute = ConditionResolverFileToken.IncreaseReference(1764);
                second = ConditionResolverFileToken.IncreaseReference(1768);
                millisecond = ConditionResolverFileToken.IncreaseReference(1772);

                isNull = value == FileTokenEditorTable.reason;
                if (isNull)
                    result = System.DateTime.MinValue;
                else
                {
                    dmtf = EditorTableEditorTable.IncreaseReference(value);

                    int emptyFlag;

                    // The string counts as empty when it equals string.Empty under
                    // PartitionTableFileToken, or when it is the very object held in
                    // PathDesignerEditorTable.reason.
                    if (!PartitionTableFileToken.IncreaseReference(string.Empty, dmtf))
                        emptyFlag = ReferenceEquals(dmtf, PathDesignerEditorTable.reason) ? 1 : 0;
                    else
                        emptyFlag = ConditionResolverFileToken.IncreaseReference(1776);
                    isEmpty = emptyFlag != 0;
                    if (isEmpty)
                        result = System.DateTime.MinValue;
                    else
                    {
                        // The length must match one constant exactly; any other length returns
                        // DateTime.MinValue before any substring is taken, so the fixed offsets
                        // below never run past the end.
                        wrongLength = (XmlFileEditorFileToken.IncreaseReference(dmtf) == ConditionResolverFileToken.IncreaseReference(1780) ? 1 : 0) == ConditionResolverFileToken.IncreaseReference(1784);
                        if (wrongLength)
                            result = System.DateTime.MinValue;
                        else
                        {
                            // Each field is a substring at a fixed start and length. It is checked
                            // against a table pattern (one for the year, one shared by month to
                            // second, one for the fraction) before being parsed, and a failed
                            // check keeps the default.
                            part = PackageSettingsFileToken.IncreaseReference(dmtf, ConditionResolverFileToken.IncreaseReference(1788), ConditionResolverFileToken.IncreaseReference(1792));
                            yearOk = ToolboxCollectionFileToken.IncreaseReference(WindowSerializerFileToken.IncreaseReference(4758), part);
                            if (yearOk)
                                year = PcitureSettingsFileToken.IncreaseReference(part);
                            part = PackageSettingsFileToken.IncreaseReference(dmtf, ConditionResolverFileToken.IncreaseReference(1796), ConditionResolverFileToken.IncreaseReference(1800));
                            monthOk = ToolboxCollectionFileToken.IncreaseReference(WindowSerializerFileToken.IncreaseReference(4767), part);
                            if (monthOk)
                                month = PcitureSettingsFileToken.IncreaseReference(part);
                            part = PackageSettingsFileToken.IncreaseReference(dmtf, ConditionResolverFileToken.IncreaseReference(1804), ConditionResolverFileToken.IncreaseReference(1808));
                            dayOk = ToolboxCollectionFileToken.IncreaseReference(WindowSerializerFileToken.IncreaseReference(4767), part);
                            if (dayOk)
                                day = PcitureSettingsFileToken.IncreaseReference(part);
                            part = PackageSettingsFileToken.IncreaseReference(dmtf, ConditionResolverFileToken.IncreaseReference(1812), ConditionResolverFileToken.IncreaseReference(1816));
                            hourOk = ToolboxCollectionFileToken.IncreaseReference(WindowSerializerFileToken.IncreaseReference(4767), part);
                            if (hourOk)
                                hour = PcitureSettingsFileToken.IncreaseReference(part);
                            part = PackageSettingsFileToken.IncreaseReference(dmtf, ConditionResolverFileToken.IncreaseReference(1820), ConditionResolverFileToken.IncreaseReference(1824));
                            minuteOk = ToolboxCollectionFileToken.IncreaseReference(WindowSerializerFileToken.IncreaseReference(4767), part);
                            if (minuteOk)
                                minute = PcitureSettingsFileToken.IncreaseReference(part);
                            part = PackageSettingsFileToken.IncreaseReference(dmtf, ConditionResolverFileToken.IncreaseReference(1828), ConditionResolverFileToken.IncreaseReference(1832));
                            secondOk = ToolboxCollectionFileToken.IncreaseReference(WindowSerializerFileToken.IncreaseReference(4767), part);
                            if (secondOk)
                                second = PcitureSettingsFileToken.IncreaseReference(part);
                            part = PackageSettingsFileToken.IncreaseReference(dmtf, ConditionResolverFileToken.IncreaseReference(1836), ConditionResolverFileToken.IncreaseReference(1840));
                            millisecondOk = ToolboxCollectionFileToken.IncreaseReference(WindowSerializerFileToken.IncreaseReference(4772), part);
                            if (millisecondOk)
                                millisecond = PcitureSettingsFileToken.IncreaseReference(part);

                            // The seven values, each parsed or defaulted, are combined into
                            // dateTime by ref. The result then goes through the same
                            // DockingPaneStreamFileToken conversion as ToDateTime.
                            StoreQueueFileToken.IncreaseReference(ref dateTime, year, month, day, hour, minute, second, millisecond);
                            result = DockingPaneStreamFileToken.IncreaseReference(ref dateTime);
                        }
                    }
                }
                return result;
            }
            catch (Exception exception)
            {
                // Field values that pass their pattern checks but cannot be combined make the
                // construction above throw; every parsed field and flag is passed to the logger
                // before the rethrow.
                ProcessLoaderFileToken.IncreaseReference(exception, new object[] { value, year, month, day, hour, minute, second, millisecond, dateTime, now, isNull, result, dmtf, part, isEmpty, wrongLength, yearOk, monthOk, dayOk, hourOk, minuteOk, secondOk, millisecondOk }); throw;
            }
        }
    }
}
