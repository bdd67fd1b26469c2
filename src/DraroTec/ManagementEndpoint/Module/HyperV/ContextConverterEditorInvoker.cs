/*
 * Reads instances over a CIM session and a WMI management scope and turns them into result
 * objects. The first DisposeTreeNode pages through the instances of a fixed query and appends a
 * ProjectConverterEditorInvoker for each accepted one to a list taken from the response. The
 * second DisposeTreeNode builds one DockingPaneTypeEditorInvoker summary per instance of an
 * optionally filtered query. InsertTemplate invokes a method on a management service object for
 * one named object and fills a single summary from the method's output. All three public methods
 * pick one of the two static namespace strings from a value read off the response, then build the
 * scope from the request. The private helpers turn raw property values into text, DateTime values
 * and escaped query literals, and both summary paths use the same setters for the property names
 * they share.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Microsoft.Management.Infrastructure;
using CytaTro.Server.DraroTec;

namespace DraroTec.ManagementEndpoint.Module.HyperV {
	internal sealed class ContextConverterEditorInvoker {
		/// <summary>
		/// The namespace strings are resolved once, at type initialization. Each public method
		/// chooses between these two on every call, based on the value
		/// DockingPaneTableEditorInvoker.InsertTemplate reads from the response.
		/// </summary>
		private static readonly string primaryNamespace = TextFileInfoEditorInvoker.DisposeTreeNode(5920);
		private static readonly string legacyNamespace = TextFileInfoEditorInvoker.DisposeTreeNode(5971);
		private static readonly string virtualMachineQuery = TextFileInfoEditorInvoker.DisposeTreeNode(6028);
		/// <summary>
		/// The summary method copies this field into a local before appending a filter, so the
		/// shared static string itself never changes between calls.
		/// </summary>
		private static readonly string summaryQuery = TextFileInfoEditorInvoker.DisposeTreeNode(6402);

		/// <summary>
		/// Walks the instances returned by virtualMachineQuery and appends one item per accepted
		/// instance to the list held by response. It returns the final position. Instances are
		/// skipped while position is below the offset from ControlContextEditorInvoker. Enumeration
		/// then stops once takenCount reaches maxCount. Instances whose element name matches their
		/// identifier property, or that fail the filter, are passed over without counting.
		/// </summary>
		public static int DisposeTreeNode(FileEditorInvoker response,
			DraroTecRequest request,
			string filter,
			int maxCount) {
			// This method tests with != and lists the primary namespace first. The other two
			// public methods test with == and list the legacy namespace first, and each compares
			// against its own table value.
			string namespaceName = (int)DockingPaneTableEditorInvoker.InsertTemplate(response) != DialogEventArgsEditorInvoker.DisposeTreeNode(336) ? primaryNamespace : legacyNamespace;
			string scopePath = SolutionTokenEditorInvoker.DisposeTreeNode(namespaceName, EmulatorOptionsEditorInvoker.DisposeTreeNode(request));
			CimSession session = global::DraroTec.ManagementEndpoint.Module.Helper.ResourceOptionsEditorInvoker.DisposeTreeNode(request);
			// The query runs against the scope path built from the chosen namespace and the
			// request. The finally block below disposes the enumerator even when an exception
			// leaves the loop.
			IEnumerable<CimInstance> instances = global::DraroTec.ManagementEndpoint.Module.Helper.ResourceOptionsEditorInvoker.DisposeTreeNode(session, scopePath, virtualMachineQuery);
			// takenCount counts only appended items. position counts offset-skipped instances and
			// appended items, but not instances dropped by the name match or the filter.
			int takenCount = DialogEventArgsEditorInvoker.DisposeTreeNode(340);
			int position = DialogEventArgsEditorInvoker.DisposeTreeNode(344);
			string elementName = string.Empty;
			IEnumerator<CimInstance> enumerator = DialogServiceEditorInvoker.DisposeTreeNode(instances);
			try {
				while (TextFileHelperEditorInvoker.DisposeTreeNode(enumerator)) {
					CimInstance instance = ResourceHelperEditorInvoker.DisposeTreeNode(enumerator);
					// The offset test runs before any other check, so it applies to the raw query
					// order. Instances that the match or filter would later drop still use up the
					// offset while position is below it. For example, with an offset of 3,
					// instances keep being skipped until position is no longer below 3. When the
					// offset is zero, the table value at slot 348 decides instead.
					bool skip = (ControlContextEditorInvoker.DisposeTreeNode(request) == 0L ?
						DialogEventArgsEditorInvoker.DisposeTreeNode(348) :
						(position < ControlContextEditorInvoker.DisposeTreeNode(request) ? 1 : 0)) != 0;
					if (skip) {
						position += DialogEventArgsEditorInvoker.DisposeTreeNode(352);
						continue;
					}

					// takenCount < maxCount is turned into 1 or 0 and compared with the table
					// value at slot 356. A maxCount of zero bypasses that comparison and uses slot
					// 360. The break ends enumeration, so later instances are never read.
					bool limitReached = (maxCount == 0 ?
						DialogEventArgsEditorInvoker.DisposeTreeNode(360) :
						((takenCount < maxCount ? 1 : 0) == DialogEventArgsEditorInvoker.DisposeTreeNode(356) ? 1 : 0)) != 0;
					if (limitReached) {
						break;
					}

					string name = XmlFileTokenEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2339)));
					// A null property becomes an empty string, so the comparisons below never
					// receive null. The same elementName is also stored on the item.
					elementName = GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2354)) == null ?
						string.Empty :
						LineStackEditorInvoker.DisposeTreeNode(QueueManagerEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2354))));
					// Compares elementName with the property that later becomes the item
					// identifier. On a match the instance is passed over, and neither position nor
					// takenCount advances.
					bool isHost = ProjectTokenEditorInvoker.DisposeTreeNode(elementName, QueueManagerEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(652))));
					if (isHost) {
						continue;
					}

					// When ActionLayoutEditorInvoker reports true for the filter, the table value
					// at slot 372 decides. Otherwise PaneConverterEditorInvoker checks the filter
					// text against elementName using the StringComparison taken from slot 364.
					// That result is turned into 1 or 0 and matched against slot 368.
					bool filteredOut = (ActionLayoutEditorInvoker.DisposeTreeNode(filter) ?
						DialogEventArgsEditorInvoker.DisposeTreeNode(372) :
						((PaneConverterEditorInvoker.DisposeTreeNode(LineStackEditorInvoker.DisposeTreeNode(filter), elementName, (StringComparison)DialogEventArgsEditorInvoker.DisposeTreeNode(364)) ? 1 : 0) == DialogEventArgsEditorInvoker.DisposeTreeNode(368) ? 1 : 0)) != 0;
					if (filteredOut) {
						continue;
					}

					string identifier = QueueManagerEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(652)));
					// The state property is read twice. Once it is mapped to text through
					// GetEnabledStateText, and once it is kept as the raw ushort, so the item
					// carries both forms.
					string stateText = GetEnabledStateText(TreeNodeEventArgsEditorInvoker.DisposeTreeNode(QueueManagerEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2363)))));
					ushort state = TreeNodeEventArgsEditorInvoker.DisposeTreeNode(QueueManagerEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2363))));
					string healthText = GetHealthStateText(TreeNodeEventArgsEditorInvoker.DisposeTreeNode(QueueManagerEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2388)))));
					// ProcessLoaderLineSite turns the status property into the ushort array that
					// GetOperationalStatusText reads by index.
					string statusText = GetOperationalStatusText(ProcessLoaderLineSite.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2411))));

					string uptimeText;
					// Uptime text stays empty both when the property is null and when its
					// converted value is zero. Otherwise the value becomes a TimeSpan formatted
					// with the pattern string from slot 2487.
					if (GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2446)) != null &&
						ComponentManagerEditorInvoker.DisposeTreeNode(QueueManagerEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2446)))) != 0ul) {
						TimeSpan uptime = QueueQueueEditorInvoker.DisposeTreeNode(ComponentManagerEditorInvoker.DisposeTreeNode(QueueManagerEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2446)))));
						uptimeText = TemplateOptionsEditorInvoker.DisposeTreeNode(ref uptime, TextFileInfoEditorInvoker.DisposeTreeNode(2487));
					} else {
						uptimeText = string.Empty;
					}

					// Each date is null when its property is null. Other values go through
					// ToDateTime, which can yield DateTime.MinValue.
					DateTime? firstDate = GetDateValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2514));
					DateTime? secondDate = GetDateValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2557));
					DateTime? thirdDate = GetDateValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2616));

					// The count goes through DirectorySerializerLineSite when the property is null
					// or its converted value equals slot 376. Otherwise
					// BuilderResolverEditorInvoker stores the value converted by
					// EditorSerializerEditorInvoker.
					bool noProcessCount = GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2639)) == null ?
						DialogEventArgsEditorInvoker.DisposeTreeNode(380) != 0 :
						(long)ComponentManagerEditorInvoker.DisposeTreeNode(QueueManagerEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2639)))) == DialogEventArgsEditorInvoker.DisposeTreeNode(376);
					int? processCount = null;
					if (noProcessCount) {
						DirectorySerializerLineSite.DisposeTreeNode(ref processCount);
					} else {
						BuilderResolverEditorInvoker.DisposeTreeNode(ref processCount, EditorSerializerEditorInvoker.DisposeTreeNode(QueueManagerEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2639)))));
					}

					// Items are written into the list held by response, not into a returned list.
					// The response is therefore the real output, and the return value carries only
					// the position.
					List<ProjectConverterEditorInvoker> items = IconSiteEditorInvoker.DisposeTreeNode(response);
					ProjectConverterEditorInvoker item = new ProjectConverterEditorInvoker();
					QueueTokenEditorInvoker.DisposeTreeNode(item, identifier);
					IconEditorInvoker.DisposeTreeNode(item, stateText);
					DeploymentDictionaryEditorInvoker.DisposeTreeNode(item, state);
					QueueLoaderEditorInvoker.DisposeTreeNode(item, healthText);
					AssistantStreamEditorInvoker.DisposeTreeNode(item, statusText);
					ComponentConverterEditorInvoker.DisposeTreeNode(item, uptimeText);
					PcitureContextEditorInvoker.DisposeTreeNode(item, firstDate);
					ConditionLoaderEditorInvoker.DisposeTreeNode(item, secondDate);
					GroupConverterEditorInvoker.DisposeTreeNode(item, thirdDate);
					AssemblySiteEditorInvoker.DisposeTreeNode(item, processCount);
					WindowHelperEditorInvoker.DisposeTreeNode(item, elementName);
					EmulatorFactoryEditorInvoker.DisposeTreeNode(items, item);
					// This and the offset branch are the only places position advances.
					position += DialogEventArgsEditorInvoker.DisposeTreeNode(384);
					takenCount++;
				}
			} finally {
				if (enumerator != null) {
					DiskQueueEditorInvoker.DisposeTreeNode(enumerator);
				}
			}

			// Returns the position after the last consumed instance. If the limit stopped the
			// loop, that is the position at the point of the break.
			return position;
		}

		/// <summary>
		/// Builds one summary per instance of summaryQuery and returns them in query order. Each
		/// field is read inside its own try block, so a failing property leaves just that field at
		/// its starting value and the instance is still added. The one exception is the status
		/// fallback, which is unguarded.
		/// </summary>
		public static List<DockingPaneTypeEditorInvoker> DisposeTreeNode(FileEditorInvoker response, DraroTecRequest request, string filter) {
			string query = summaryQuery;
			List<DockingPaneTypeEditorInvoker> summaries = RegistryHelperEditorInvoker.DisposeTreeNode();
			// When hasFilter holds, TemplateScopeEditorInvoker receives the query, a fixed string,
			// the escaped filter and another fixed string, and its result becomes the query.
			// Escaping is needed because the filter text is placed inside the query text.
			bool hasFilter = (ActionLayoutEditorInvoker.DisposeTreeNode(filter) ? 1 : 0) ==
				DialogEventArgsEditorInvoker.DisposeTreeNode(680);
			if (hasFilter) {
				query = TemplateScopeEditorInvoker.DisposeTreeNode(query, TextFileInfoEditorInvoker.DisposeTreeNode(2658), EscapeQueryValue(filter), TextFileInfoEditorInvoker.DisposeTreeNode(1012));
			}

			string namespaceName = (int)DockingPaneTableEditorInvoker.InsertTemplate(response) ==
				DialogEventArgsEditorInvoker.DisposeTreeNode(684) ?
				legacyNamespace :
				primaryNamespace;
			string scopePath = SolutionTokenEditorInvoker.DisposeTreeNode(namespaceName, EmulatorOptionsEditorInvoker.DisposeTreeNode(request));
			CimSession session = global::DraroTec.ManagementEndpoint.Module.Helper.ResourceOptionsEditorInvoker.DisposeTreeNode(request);
			IEnumerable<CimInstance> instances = global::DraroTec.ManagementEndpoint.Module.Helper.ResourceOptionsEditorInvoker.DisposeTreeNode(session, scopePath, query);
			IEnumerator<CimInstance> enumerator = DialogServiceEditorInvoker.DisposeTreeNode(instances);
			try {
				while (TextFileHelperEditorInvoker.DisposeTreeNode(enumerator)) {
					CimInstance instance = ResourceHelperEditorInvoker.DisposeTreeNode(enumerator);
					string name = "";
					try {
						// The name is read from property 2717, with null becoming empty. It is
						// passed through GroupCollectionEditorInvoker with text 2738 and an empty
						// string, then split on a separator array with one slot set from the
						// table. The element at slot 700 is kept. If the split yields too few
						// parts, the exception is swallowed and name stays empty.
						string rawName = GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2717)) == null ?
							string.Empty :
							LineStackEditorInvoker.DisposeTreeNode(QueueManagerEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2717))));
						rawName = GroupCollectionEditorInvoker.DisposeTreeNode(rawName, TextFileInfoEditorInvoker.DisposeTreeNode(2738), "");
						char[] nameSeparators = SymbolProviderLineSite.DisposeTreeNode(DialogEventArgsEditorInvoker.DisposeTreeNode(688));
						nameSeparators[DialogEventArgsEditorInvoker.DisposeTreeNode(692)] = (char)DialogEventArgsEditorInvoker.DisposeTreeNode(696);
						name = SolutionManagerEditorInvoker.DisposeTreeNode(rawName, nameSeparators)[DialogEventArgsEditorInvoker.DisposeTreeNode(700)];
					} catch { }

					DateTime? creationTime = null;
					// This is the same ReferenceHelperLineSite call that GetDateValue uses for a
					// null property. A throwing read therefore leaves creationTime in that state.
					ReferenceHelperLineSite.DisposeTreeNode(ref creationTime);
					try {
						creationTime = GetDateValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2759));
					} catch { }

					string caption = "";
					try {
						caption = GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2784)) == null ?
							string.Empty :
							LineStackEditorInvoker.DisposeTreeNode(QueueManagerEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2784))));
					} catch { }

					string notes = "";
					try {
						notes = GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2799)) == null ?
							string.Empty :
							LineStackEditorInvoker.DisposeTreeNode(QueueManagerEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2799))));
					} catch { }

					string hostName = "";
					try {
						string hostValue;
						// Follows the same split-and-pick pattern as the name, with its own
						// separator and index from the table. A null property gives an empty host.
						if (GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2840)) != null) {
							string rawHost = QueueManagerEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2840)));
							char[] hostSeparators = SymbolProviderLineSite.DisposeTreeNode(DialogEventArgsEditorInvoker.DisposeTreeNode(704));
							hostSeparators[DialogEventArgsEditorInvoker.DisposeTreeNode(708)] = (char)DialogEventArgsEditorInvoker.DisposeTreeNode(712);
							hostValue = SolutionManagerEditorInvoker.DisposeTreeNode(rawHost, hostSeparators)[DialogEventArgsEditorInvoker.DisposeTreeNode(716)];
						} else {
							hostValue = string.Empty;
						}

						hostName = hostValue;
					} catch { }

					string guestOperatingSystem = "";
					try {
						// The same two fixed strings are applied through
						// GroupCollectionEditorInvoker in InsertTemplate, so both paths produce
						// the guest text the same way.
						guestOperatingSystem = GroupCollectionEditorInvoker.DisposeTreeNode(XmlFileTokenEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2881))), TextFileInfoEditorInvoker.DisposeTreeNode(2892), TextFileInfoEditorInvoker.DisposeTreeNode(2897));
					} catch { }

					// The default comes from the table and is cast to ushort. It remains in place
					// if the property cannot be read or converted.
					ushort enabledState = (ushort)DialogEventArgsEditorInvoker.DisposeTreeNode(720);
					try {
						enabledState = TreeNodeEventArgsEditorInvoker.DisposeTreeNode(QueueManagerEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2902))));
					} catch { }

					// When the read fails, every such summary refers to the same array object held
					// in FormManagerLineSite.nextKeywords.
					ushort[] operationalStatus = FormManagerLineSite.nextKeywords;
					try {
						operationalStatus = ProcessLoaderLineSite.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2929)));
					} catch { }

					string statusText = "";
					try {
						// The status property is parsed to an int and mapped by GetStatusText. If
						// that throws, the catch stores the raw property text instead. That
						// fallback read has no guard of its own, so an exception there leaves the
						// method after the finally disposes the enumerator.
						statusText = GetStatusText(EditorSerializerEditorInvoker.DisposeTreeNode(XmlFileTokenEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2970)))));
					} catch {
						statusText = XmlFileTokenEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2970)));
					}

					int numberValue = DialogEventArgsEditorInvoker.DisposeTreeNode(724);
					try {
						numberValue = EditorSerializerEditorInvoker.DisposeTreeNode(XmlFileTokenEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(2989))));
					} catch { }

					bool flagValue = DialogEventArgsEditorInvoker.DisposeTreeNode(728) != 0;
					try {
						flagValue = ProjectLayoutEditorInvoker.DisposeTreeNode(XmlFileTokenEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(3032))));
					} catch { }

					// The total is read before the remaining value because the remaining
					// calculation below multiplies by it. If this read fails, the remaining value
					// is computed from the table default.
					long totalValue = DialogEventArgsEditorInvoker.DisposeTreeNode(732);
					try {
						totalValue = ResourceSetEditorInvoker.DisposeTreeNode(XmlFileTokenEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(3089))));
					} catch { }

					long remainingValue = DialogEventArgsEditorInvoker.DisposeTreeNode(736);
					try {
						long percentValue = EditorSerializerEditorInvoker.DisposeTreeNode(XmlFileTokenEditorInvoker.DisposeTreeNode(GetPropertyValue(instance, TextFileInfoEditorInvoker.DisposeTreeNode(3112))));
						// canCalculate compares the percent test with slot 744. The formula
						// multiplies before dividing, so truncation happens only once, at the end.
						// For example, a total of 10, a difference of 7 and a divisor of 4 give 70
						// / 4 = 17, whereas dividing first would give 10 * 1 = 10.
						bool canCalculate = (percentValue == DialogEventArgsEditorInvoker.DisposeTreeNode(740) ? 1 : 0) ==
							DialogEventArgsEditorInvoker.DisposeTreeNode(744);
						if (canCalculate) {
							remainingValue = totalValue * (DialogEventArgsEditorInvoker.DisposeTreeNode(748) - percentValue) / DialogEventArgsEditorInvoker.DisposeTreeNode(752);
						}
					} catch { }

					// The same setters are used by InsertTemplate, so a summary has the same
					// layout whichever method filled it. The host setter is only called here.
					DockingPaneTypeEditorInvoker summary = new DockingPaneTypeEditorInvoker();
					ReferenceTokenEditorInvoker.DisposeTreeNode(summary, name);
					AddinStackEditorInvoker.DisposeTreeNode(summary, creationTime);
					AddinEventArgsEditorInvoker.DisposeTreeNode(summary, caption);
					ServerDesignerEditorInvoker.DisposeTreeNode(summary, notes);
					ResourceManagerEditorInvoker.DisposeTreeNode(summary, hostName);
					SymbolTypeEditorInvoker.DisposeTreeNode(summary, guestOperatingSystem);
					ReferenceContextEditorInvoker.DisposeTreeNode(summary, enabledState);
					FormTypeEditorInvoker.DisposeTreeNode(summary, operationalStatus);
					TemplateInvokerEditorInvoker.DisposeTreeNode(summary, statusText);
					DomainTypeEditorInvoker.DisposeTreeNode(summary, remainingValue);
					BookmarkEditorInvoker.DisposeTreeNode(summary, numberValue);
					OptionsManagerEditorInvoker.DisposeTreeNode(summary, totalValue);
					PaneInfoEditorInvoker.DisposeTreeNode(summary, flagValue);
					MenuItemTreeEditorInvoker.DisposeTreeNode(summaries, summary);
				}
			} finally {
				if (enumerator != null) {
					DiskQueueEditorInvoker.DisposeTreeNode(enumerator);
				}
			}

			return summaries;
		}

		/// <summary>
		/// Builds a ManagementScope, locates the object related to virtualMachineName, and invokes
		/// method 3214 on a service object with that object's path and a list of requested info
		/// codes. It then fills one summary from the returned items. The returned list always holds
		/// that single summary, whose name is the requested name rather than a value read from the
		/// output.
		/// </summary>
		public static List<DockingPaneTypeEditorInvoker> InsertTemplate(FileEditorInvoker response, DraroTecRequest request, string virtualMachineName) {
			ManagementScope scope = global::DraroTec.ManagementEndpoint.Module.Helper.DockingPaneListEditorInvoker.DisposeTreeNode(request, (int)DockingPaneTableEditorInvoker.InsertTemplate(response) == DialogEventArgsEditorInvoker.DisposeTreeNode(880) ? legacyNamespace : primaryNamespace);
			// The service object is fetched from the scope by the fixed string 3143. It supplies
			// both the parameter template and the method invocation, so the same method name 3214
			// must be used for both.
			ManagementObject managementService = PaneSettingsEditorInvoker.DisposeTreeNode(scope, TextFileInfoEditorInvoker.DisposeTreeNode(3143));
			// If no related object is found, FindRelatedObject returns the value in
			// ToolbarHelperLineSite.nextKeywords, and that value is what goes into targets.
			ManagementObject relatedObject = FindRelatedObject(virtualMachineName, scope);
			ManagementObject[] targets = DiskDictionaryLineSite.DisposeTreeNode(DialogEventArgsEditorInvoker.DisposeTreeNode(884));
			targets[DialogEventArgsEditorInvoker.DisposeTreeNode(888)] = relatedObject;
			ManagementBaseObject inParams = AddinInfoEditorInvoker.DisposeTreeNode(managementService, TextFileInfoEditorInvoker.DisposeTreeNode(3214));
			// targetPaths is sized from the length of targets. Each target is converted through
			// PluginServiceEditorInvoker and AddinTreeEditorInvoker into the string placed at the
			// same index.
			string[] targetPaths = PageSerializerLineSite.DisposeTreeNode((int)ProjectOptionsLineSite.DisposeTreeNode(targets));
			for (int index = DialogEventArgsEditorInvoker.DisposeTreeNode(892); index < (int)ImageTreeLineSite.DisposeTreeNode(targetPaths); index += DialogEventArgsEditorInvoker.DisposeTreeNode(896)) {
				targetPaths[index] = AddinTreeEditorInvoker.DisposeTreeNode(PluginServiceEditorInvoker.DisposeTreeNode(targets[index]));
			}

			uint[] requestedInfo = XmlFileSetLineSite.DisposeTreeNode(DialogEventArgsEditorInvoker.DisposeTreeNode(900));
			// Each visited index that is not excluded stores its own value, cast through ushort,
			// into the uint array. An index is excluded when it equals slot 908 or 912 and slot
			// 920 is nonzero, or when it equals slot 916. Excluded indexes keep whatever
			// XmlFileSetLineSite put there.
			for (int info = DialogEventArgsEditorInvoker.DisposeTreeNode(904); info < DialogEventArgsEditorInvoker.DisposeTreeNode(928); info += DialogEventArgsEditorInvoker.DisposeTreeNode(924)) {
				bool skip = (!(info != DialogEventArgsEditorInvoker.DisposeTreeNode(908) && info != DialogEventArgsEditorInvoker.DisposeTreeNode(912)) ?
					DialogEventArgsEditorInvoker.DisposeTreeNode(920) :
					(info == DialogEventArgsEditorInvoker.DisposeTreeNode(916) ? 1 : 0)) != 0;
				if (!skip) {
					requestedInfo[info] = (ushort)info;
				}
			}

			// Parameter name 1123 is the same string id that FindRelatedObject passes as one of
			// its role arguments.
			RegistryResolverEditorInvoker.DisposeTreeNode(inParams, TextFileInfoEditorInvoker.DisposeTreeNode(1123), targetPaths);
			RegistryResolverEditorInvoker.DisposeTreeNode(inParams, TextFileInfoEditorInvoker.DisposeTreeNode(3257), requestedInfo);
			ManagementBaseObject outParams = VectorCollectionEditorInvoker.DisposeTreeNode(managementService, TextFileInfoEditorInvoker.DisposeTreeNode(3214), inParams, PcitureProviderLineSite.nextKeywords);
			List<DockingPaneTypeEditorInvoker> result = RegistryHelperEditorInvoker.DisposeTreeNode();
			DockingPaneTypeEditorInvoker summary = new DockingPaneTypeEditorInvoker();
			ReferenceTokenEditorInvoker.DisposeTreeNode(summary, virtualMachineName);
			// The return value property 3298 is read as a uint and then as an int before being
			// compared with slot 932. Only that case reads the output items.
			bool succeeded = (int)(uint)ViewTreeEditorInvoker.DisposeTreeNode(outParams, TextFileInfoEditorInvoker.DisposeTreeNode(3298)) ==
				DialogEventArgsEditorInvoker.DisposeTreeNode(932);
			if (succeeded) {
				// Every item writes into the one summary. When several items carry the same
				// property, the last one read wins, and property names not listed below are
				// ignored.
				ManagementBaseObject[] summaryItems = BuilderStackLineSite.DisposeTreeNode(ViewTreeEditorInvoker.DisposeTreeNode(outParams, TextFileInfoEditorInvoker.DisposeTreeNode(3321)));
				for (int itemIndex = DialogEventArgsEditorInvoker.DisposeTreeNode(936); itemIndex < (int)PartitionCollectionLineSite.DisposeTreeNode(summaryItems); itemIndex += DialogEventArgsEditorInvoker.DisposeTreeNode(1204)) {
					ManagementBaseObject item = summaryItems[itemIndex];
					// Only the property name is taken from each entry. The value is read again
					// from the item by the fixed id, using the same ids as the summary query path.
					PropertyDataCollection.PropertyDataEnumerator properties = ViewHelperEditorInvoker.DisposeTreeNode(PathInvokerEditorInvoker.DisposeTreeNode(item));
					try {
						while (ConfigScopeEditorInvoker.DisposeTreeNode(properties)) {
							PropertyData property = SelectionSettingsEditorInvoker.DisposeTreeNode(properties);
							string propertyName = EditorEventArgsEditorInvoker.DisposeTreeNode(property);
							if (ProjectTokenEditorInvoker.DisposeTreeNode(propertyName, TextFileInfoEditorInvoker.DisposeTreeNode(2989))) {
								BookmarkEditorInvoker.DisposeTreeNode(summary, ResourceSetEditorInvoker.DisposeTreeNode(XmlFileTokenEditorInvoker.DisposeTreeNode(ViewTreeEditorInvoker.DisposeTreeNode(item, TextFileInfoEditorInvoker.DisposeTreeNode(2989)))));
							} else if (ProjectTokenEditorInvoker.DisposeTreeNode(propertyName, TextFileInfoEditorInvoker.DisposeTreeNode(2759))) {
								DateTime? creationTime = null;
								ReferenceHelperLineSite.DisposeTreeNode(ref creationTime);
								TemplateSiteEditorInvoker.DisposeTreeNode(ref creationTime, ParseCimDateTime(ViewTreeEditorInvoker.DisposeTreeNode(item, TextFileInfoEditorInvoker.DisposeTreeNode(2759))));
								AddinStackEditorInvoker.DisposeTreeNode(summary, creationTime);
							} else if (ProjectTokenEditorInvoker.DisposeTreeNode(propertyName, TextFileInfoEditorInvoker.DisposeTreeNode(2799))) {
								ServerDesignerEditorInvoker.DisposeTreeNode(summary, XmlFileTokenEditorInvoker.DisposeTreeNode(ViewTreeEditorInvoker.DisposeTreeNode(item, TextFileInfoEditorInvoker.DisposeTreeNode(2799))));
							} else if (ProjectTokenEditorInvoker.DisposeTreeNode(propertyName, TextFileInfoEditorInvoker.DisposeTreeNode(2970))) {
								string statusText = GetStatusText(EditorSerializerEditorInvoker.DisposeTreeNode(XmlFileTokenEditorInvoker.DisposeTreeNode(ViewTreeEditorInvoker.DisposeTreeNode(item, TextFileInfoEditorInvoker.DisposeTreeNode(2970)))));
								TemplateInvokerEditorInvoker.DisposeTreeNode(summary, statusText);
							} else if (ProjectTokenEditorInvoker.DisposeTreeNode(propertyName, TextFileInfoEditorInvoker.DisposeTreeNode(3112))) {
								// The total is read from the item here, so this result does not
								// depend on whether the total property was enumerated before the
								// percent property. The formula is the same as in the query path,
								// and on any exception the table default at slot 1176 is kept.
								long remainingValue = DialogEventArgsEditorInvoker.DisposeTreeNode(1176);
								try {
									long totalValue = ResourceSetEditorInvoker.DisposeTreeNode(XmlFileTokenEditorInvoker.DisposeTreeNode(ViewTreeEditorInvoker.DisposeTreeNode(item, TextFileInfoEditorInvoker.DisposeTreeNode(3089))));
									long percentValue = ResourceSetEditorInvoker.DisposeTreeNode(XmlFileTokenEditorInvoker.DisposeTreeNode(ViewTreeEditorInvoker.DisposeTreeNode(item, TextFileInfoEditorInvoker.DisposeTreeNode(3112))));
									bool canCalculate = (percentValue == DialogEventArgsEditorInvoker.DisposeTreeNode(1180) ? 1 : 0) ==
										DialogEventArgsEditorInvoker.DisposeTreeNode(1184);
									if (canCalculate) {
										remainingValue = totalValue * (DialogEventArgsEditorInvoker.DisposeTreeNode(1188) - percentValue) / DialogEventArgsEditorInvoker.DisposeTreeNode(1192);
									}
								} catch { }

								DomainTypeEditorInvoker.DisposeTreeNode(summary, remainingValue);
							} else if (ProjectTokenEditorInvoker.DisposeTreeNode(propertyName, TextFileInfoEditorInvoker.DisposeTreeNode(3032))) {
								bool flagValue = ProjectLayoutEditorInvoker.DisposeTreeNode(XmlFileTokenEditorInvoker.DisposeTreeNode(ViewTreeEditorInvoker.DisposeTreeNode(item, TextFileInfoEditorInvoker.DisposeTreeNode(3032))));
								PaneInfoEditorInvoker.DisposeTreeNode(summary, flagValue);
							} else if (ProjectTokenEditorInvoker.DisposeTreeNode(propertyName, TextFileInfoEditorInvoker.DisposeTreeNode(3089))) {
								long totalValue = ResourceSetEditorInvoker.DisposeTreeNode(XmlFileTokenEditorInvoker.DisposeTreeNode(ViewTreeEditorInvoker.DisposeTreeNode(item, TextFileInfoEditorInvoker.DisposeTreeNode(3089))));
								OptionsManagerEditorInvoker.DisposeTreeNode(summary, totalValue);
							} else if (ProjectTokenEditorInvoker.DisposeTreeNode(propertyName, TextFileInfoEditorInvoker.DisposeTreeNode(2881))) {
								string guestOperatingSystem = XmlFileTokenEditorInvoker.DisposeTreeNode(ViewTreeEditorInvoker.DisposeTreeNode(item, TextFileInfoEditorInvoker.DisposeTreeNode(2881)));
								guestOperatingSystem = GroupCollectionEditorInvoker.DisposeTreeNode(guestOperatingSystem, TextFileInfoEditorInvoker.DisposeTreeNode(2892), TextFileInfoEditorInvoker.DisposeTreeNode(2897));
								SymbolTypeEditorInvoker.DisposeTreeNode(summary, guestOperatingSystem);
							} else if (ProjectTokenEditorInvoker.DisposeTreeNode(propertyName, TextFileInfoEditorInvoker.DisposeTreeNode(2902))) {
								ushort enabledState = TreeNodeEventArgsEditorInvoker.DisposeTreeNode(XmlFileTokenEditorInvoker.DisposeTreeNode(ViewTreeEditorInvoker.DisposeTreeNode(item, TextFileInfoEditorInvoker.DisposeTreeNode(2902))));
								ReferenceContextEditorInvoker.DisposeTreeNode(summary, enabledState);
							} else if (ProjectTokenEditorInvoker.DisposeTreeNode(propertyName, TextFileInfoEditorInvoker.DisposeTreeNode(2929))) {
								ushort[] operationalStatus = ProcessLoaderLineSite.DisposeTreeNode(ViewTreeEditorInvoker.DisposeTreeNode(item, TextFileInfoEditorInvoker.DisposeTreeNode(2929)));
								FormTypeEditorInvoker.DisposeTreeNode(summary, operationalStatus);
							} else if (ProjectTokenEditorInvoker.DisposeTreeNode(propertyName, TextFileInfoEditorInvoker.DisposeTreeNode(2784))) {
								AddinEventArgsEditorInvoker.DisposeTreeNode(summary, XmlFileTokenEditorInvoker.DisposeTreeNode(ViewTreeEditorInvoker.DisposeTreeNode(item, TextFileInfoEditorInvoker.DisposeTreeNode(2784))));
							}
						}
					} finally {
						// The property enumerator is disposed through its IDisposable view, and
						// only when that view is not null.
						IDisposable disposable = ProjectManagerLineSite.DisposeTreeNode(properties);
						if (disposable != null) {
							DiskQueueEditorInvoker.DisposeTreeNode(disposable);
						}
					}
				}
			} else {
				// On a non-success return value, no output items are read. If this call returns
				// normally, the summary still holds only the name.
				DatabaseOptionsEditorInvoker.DisposeTreeNode(TextFileInfoEditorInvoker.DisposeTreeNode(4219));
			}

			// Both parameter objects are released after reading, and then the single summary is
			// appended.
			ClientContextEditorInvoker.DisposeTreeNode(inParams);
			ClientContextEditorInvoker.DisposeTreeNode(outParams);
			MenuItemTreeEditorInvoker.DisposeTreeNode(result, summary);
			return result;
		}

		/// <summary>
		/// Returns the value of the named property. Callers rely on a null result for an absent or
		/// empty value and test for it before converting.
		/// </summary>
		private static object GetPropertyValue(CimInstance instance, string propertyName) {
			return DialogCollectionEditorInvoker.DisposeTreeNode(EmulatorDesignerEditorInvoker.DisposeTreeNode(ServerFactoryEditorInvoker.DisposeTreeNode(instance), propertyName));
		}

		/// <summary>
		/// Reads the property twice: once for the null test and once for ToDateTime. A null
		/// property sends result through ReferenceHelperLineSite instead.
		/// </summary>
		private static DateTime? GetDateValue(CimInstance instance, string propertyName) {
			DateTime? result = null;
			if (GetPropertyValue(instance, propertyName) != null) {
				result = new DateTime?(ToDateTime(GetPropertyValue(instance, propertyName)));
			} else {
				ReferenceHelperLineSite.DisposeTreeNode(ref result);
			}

			return result;
		}

		/// <summary>
		/// Backslashes are doubled first, so the backslashes added for quotes are not doubled
		/// again. For example, O'Brien becomes O\'Brien, and a\b becomes a\\b. A null value stays
		/// null.
		/// </summary>
		private static string EscapeQueryValue(string value) {
			if (value == null) {
				return null;
			}

			return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
		}

		/// <summary>
		/// Maps a status code to text by comparing it against four table values. Any other code
		/// returns string 4436, the same text that GetEnabledStateText returns for state 0.
		/// </summary>
		private static string GetStatusText(int status) {
			if (status == DialogEventArgsEditorInvoker.DisposeTreeNode(1592)) {
				return TextFileInfoEditorInvoker.DisposeTreeNode(4326);
			}

			if (status == DialogEventArgsEditorInvoker.DisposeTreeNode(1596)) {
				return TextFileInfoEditorInvoker.DisposeTreeNode(4339);
			}

			if (status == DialogEventArgsEditorInvoker.DisposeTreeNode(1600)) {
				return TextFileInfoEditorInvoker.DisposeTreeNode(4358);
			}

			if (status == DialogEventArgsEditorInvoker.DisposeTreeNode(1604)) {
				return TextFileInfoEditorInvoker.DisposeTreeNode(4389);
			}

			return TextFileInfoEditorInvoker.DisposeTreeNode(4436);
		}

		/// <summary>
		/// Returns the first summary whose AspectTokenEditorInvoker value matches name through
		/// ProjectTokenEditorInvoker. With no match it returns
		/// ConnectionAttributeLineSite.nextKeywords. The list enumerator is disposed in every case.
		/// </summary>
		private static DockingPaneTypeEditorInvoker FindByName(List<DockingPaneTypeEditorInvoker> summaries, string name) {
			List<DockingPaneTypeEditorInvoker>.Enumerator enumerator = DeviceEditorInvoker.DisposeTreeNode(summaries);
			try {
				while (StoreScopeEditorInvoker.DisposeTreeNode(ref enumerator)) {
					DockingPaneTypeEditorInvoker summary = SolutionDesignerEditorInvoker.DisposeTreeNode(ref enumerator);
					if (ProjectTokenEditorInvoker.DisposeTreeNode(AspectTokenEditorInvoker.DisposeTreeNode(summary), name)) {
						return summary;
					}
				}
			} finally {
				enumerator.Dispose();
			}

			return ConnectionAttributeLineSite.nextKeywords;
		}

		private string GetDefaultText() {
			return "";
		}

		/// <summary>
		/// Codes 0 through 10 map directly to fixed strings. Codes 9 and 10 share their text with
		/// offsets 0 and 2 of the second switch.
		/// </summary>
		private static string GetEnabledStateText(ushort state) {
			switch (state) {
			case 0:
				return TextFileInfoEditorInvoker.DisposeTreeNode(4436);
			case 1:
				return TextFileInfoEditorInvoker.DisposeTreeNode(5152);
			case 2:
				return TextFileInfoEditorInvoker.DisposeTreeNode(5163);
			case 3:
				return TextFileInfoEditorInvoker.DisposeTreeNode(5178);
			case 4:
				return TextFileInfoEditorInvoker.DisposeTreeNode(5185);
			case 5:
				return TextFileInfoEditorInvoker.DisposeTreeNode(5212);
			case 6:
				return TextFileInfoEditorInvoker.DisposeTreeNode(5241);
			case 7:
				return TextFileInfoEditorInvoker.DisposeTreeNode(5252);
			case 8:
				return TextFileInfoEditorInvoker.DisposeTreeNode(5267);
			case 9:
				return TextFileInfoEditorInvoker.DisposeTreeNode(5284);
			case 10:
				return TextFileInfoEditorInvoker.DisposeTreeNode(5297);
			}

			// Codes past the first range are mapped by their offset from slot 2344. Offsets 4 and
			// 7 have no case and fall through to the numeric fallback.
			switch (state - DialogEventArgsEditorInvoker.DisposeTreeNode(2344)) {
			case 0:
				return TextFileInfoEditorInvoker.DisposeTreeNode(5284);
			case 1:
				return TextFileInfoEditorInvoker.DisposeTreeNode(5314);
			case 2:
				return TextFileInfoEditorInvoker.DisposeTreeNode(5297);
			case 3:
				return TextFileInfoEditorInvoker.DisposeTreeNode(5333);
			case 5:
				return TextFileInfoEditorInvoker.DisposeTreeNode(5358);
			case 6:
				return TextFileInfoEditorInvoker.DisposeTreeNode(5371);
			case 8:
				return TextFileInfoEditorInvoker.DisposeTreeNode(5388);
			case 9:
				return TextFileInfoEditorInvoker.DisposeTreeNode(5403);
			}

			// Any unmatched code is returned as BuilderSiteEditorInvoker's text form of the
			// number.
			return BuilderSiteEditorInvoker.DisposeTreeNode(ref state);
		}

		/// <summary>
		/// Three table values map to fixed texts, and any other value falls back to
		/// BuilderSiteEditorInvoker's text form of the number. The first text, 5420, is also what
		/// GetOperationalStatusText uses for offset 0.
		/// </summary>
		private static string GetHealthStateText(ushort health) {
			if (health == DialogEventArgsEditorInvoker.DisposeTreeNode(2348)) {
				return TextFileInfoEditorInvoker.DisposeTreeNode(5420);
			}

			if (health == DialogEventArgsEditorInvoker.DisposeTreeNode(2352)) {
				return TextFileInfoEditorInvoker.DisposeTreeNode(5425);
			}

			if (health == DialogEventArgsEditorInvoker.DisposeTreeNode(2356)) {
				return TextFileInfoEditorInvoker.DisposeTreeNode(5452);
			}

			return BuilderSiteEditorInvoker.DisposeTreeNode(ref health);
		}

		private static string GetOperationalStatusText(ushort[] statuses) {
			string text = string.Empty;
			// An array whose length equals slot 2360 returns empty text before any element is
			// read.
			if ((int)ViewDesignerLineSite.DisposeTreeNode(statuses) == DialogEventArgsEditorInvoker.DisposeTreeNode(2360)) {
				return text;
			}

			ushort primaryStatus = statuses[DialogEventArgsEditorInvoker.DisposeTreeNode(2364)];
			// The primary code is first tested by its offset from slot 2372, where offsets 0, 1
			// and 3 have texts. It is then compared with three further absolute values. An
			// unmatched primary code leaves the text empty.
			int statusOffset = primaryStatus - DialogEventArgsEditorInvoker.DisposeTreeNode(2372);
			if (statusOffset == 0) {
				text = TextFileInfoEditorInvoker.DisposeTreeNode(5420);
			} else if (statusOffset == 1) {
				text = TextFileInfoEditorInvoker.DisposeTreeNode(5485);
			} else if (statusOffset == 3) {
				text = TextFileInfoEditorInvoker.DisposeTreeNode(5502);
			} else if (primaryStatus == DialogEventArgsEditorInvoker.DisposeTreeNode(2376)) {
				text = TextFileInfoEditorInvoker.DisposeTreeNode(5539);
			} else if (primaryStatus == DialogEventArgsEditorInvoker.DisposeTreeNode(2380)) {
				text = TextFileInfoEditorInvoker.DisposeTreeNode(5554);
			} else if (primaryStatus == DialogEventArgsEditorInvoker.DisposeTreeNode(2384)) {
				text = TextFileInfoEditorInvoker.DisposeTreeNode(5575);
			}

			// The secondary code is not read when the length equals slot 2388, or when the element
			// at slot 2392 equals slot 2396. Either case returns the primary text alone.
			bool noSecondaryStatus = ((int)ViewDesignerLineSite.DisposeTreeNode(statuses) == DialogEventArgsEditorInvoker.DisposeTreeNode(2388) ?
				DialogEventArgsEditorInvoker.DisposeTreeNode(2400) :
				(statuses[DialogEventArgsEditorInvoker.DisposeTreeNode(2392)] == DialogEventArgsEditorInvoker.DisposeTreeNode(2396) ? 1 : 0)) != 0;
			if (noSecondaryStatus) {
				return text;
			}

			ushort secondaryStatus = statuses[DialogEventArgsEditorInvoker.DisposeTreeNode(2404)];
			// Offsets 0 through 6 from slot 2408 each combine the primary text with a fixed suffix
			// through DockingPaneFactoryEditorInvoker. Any other offset leaves the primary text
			// unchanged.
			switch (secondaryStatus - DialogEventArgsEditorInvoker.DisposeTreeNode(2408)) {
			case 0:
				text = DockingPaneFactoryEditorInvoker.DisposeTreeNode(text, TextFileInfoEditorInvoker.DisposeTreeNode(5590));
				break;
			case 1:
				text = DockingPaneFactoryEditorInvoker.DisposeTreeNode(text, TextFileInfoEditorInvoker.DisposeTreeNode(5631));
				break;
			case 2:
				text = DockingPaneFactoryEditorInvoker.DisposeTreeNode(text, TextFileInfoEditorInvoker.DisposeTreeNode(5672));
				break;
			case 3:
				text = DockingPaneFactoryEditorInvoker.DisposeTreeNode(text, TextFileInfoEditorInvoker.DisposeTreeNode(5713));
				break;
			case 4:
				text = DockingPaneFactoryEditorInvoker.DisposeTreeNode(text, TextFileInfoEditorInvoker.DisposeTreeNode(5752));
				break;
			case 5:
				text = DockingPaneFactoryEditorInvoker.DisposeTreeNode(text, TextFileInfoEditorInvoker.DisposeTreeNode(5785));
				break;
			case 6:
				text = DockingPaneFactoryEditorInvoker.DisposeTreeNode(text, TextFileInfoEditorInvoker.DisposeTreeNode(5842));
				break;
			}

			return text;
		}

		/// <summary>
		/// Returns DateTime.MinValue when the value equals NetworkSerializerLineSite.nextKeywords
		/// or when the nullable conversion has no value. Otherwise the extracted date is passed
		/// through FunctionStreamEditorInvoker before it is returned.
		/// </summary>
		private static DateTime ToDateTime(object value) {
			if (value == NetworkSerializerLineSite.nextKeywords) {
				return DateTime.MinValue;
			}

			DateTime? date = (DateTime?)ProcessEditorLineSite.DisposeTreeNode(value);
			bool hasNoValue = (TemplateSetEditorInvoker.DisposeTreeNode(ref date) ? 1 : 0) ==
				DialogEventArgsEditorInvoker.DisposeTreeNode(2412);
			if (hasNoValue) {
				return DateTime.MinValue;
			}

			DateTime dateValue = BookmarkStreamEditorInvoker.DisposeTreeNode(ref date);
			return FunctionStreamEditorInvoker.DisposeTreeNode(ref dateValue);
		}

		private static DateTime ParseCimDateTime(object value) {
			// The year defaults to the one read from the current time. The other fields take
			// defaults from the table, and each field is overwritten only when its substring
			// passes the check below.
			DateTime now = DomainListEditorInvoker.DisposeTreeNode();
			int year = PartitionScopeEditorInvoker.DisposeTreeNode(ref now);
			int month = DialogEventArgsEditorInvoker.DisposeTreeNode(2416);
			int day = DialogEventArgsEditorInvoker.DisposeTreeNode(2420);
			int hour = DialogEventArgsEditorInvoker.DisposeTreeNode(2424);
			int minute = DialogEventArgsEditorInvoker.DisposeTreeNode(2428);
			int second = DialogEventArgsEditorInvoker.DisposeTreeNode(2432);
			int millisecond = DialogEventArgsEditorInvoker.DisposeTreeNode(2436);
			if (value == NetworkSerializerLineSite.nextKeywords) {
				return DateTime.MinValue;
			}

			string text = ResourceAttributeLineSite.DisposeTreeNode(value);
			int isEmpty;
			// Text equal to the empty string takes slot 2440. Any other text is treated as empty
			// only if it is the very same object as ProjectInfoLineSite.nextKeywords, which is a
			// reference check rather than a content check.
			if (!ProjectTokenEditorInvoker.DisposeTreeNode(string.Empty, text)) {
				isEmpty = (object)text == (object)ProjectInfoLineSite.nextKeywords ? 1 : 0;
			} else {
				isEmpty = DialogEventArgsEditorInvoker.DisposeTreeNode(2440);
			}

			if (isEmpty != 0) {
				return DateTime.MinValue;
			}

			// The text length is compared with slot 2444, and that result is matched against slot
			// 2448. Texts that fail this test return DateTime.MinValue before any substring is
			// taken.
			bool invalidLength = (FileInfoEditorInvoker.DisposeTreeNode(text) == DialogEventArgsEditorInvoker.DisposeTreeNode(2444) ? 1 : 0) ==
				DialogEventArgsEditorInvoker.DisposeTreeNode(2448);
			if (invalidLength) {
				return DateTime.MinValue;
			}

			// Each field is cut from a fixed start and length and checked against pattern 5899,
			// 5908 or 5913 by QueueInfoEditorInvoker. A part that fails its check keeps the
			// default, so a partly malformed string still yields a date.
			string part = ConnectionServiceEditorInvoker.DisposeTreeNode(text, DialogEventArgsEditorInvoker.DisposeTreeNode(2452), DialogEventArgsEditorInvoker.DisposeTreeNode(2456));
			if (QueueInfoEditorInvoker.DisposeTreeNode(TextFileInfoEditorInvoker.DisposeTreeNode(5899), part)) {
				year = EditorSerializerEditorInvoker.DisposeTreeNode(part);
			}

			part = ConnectionServiceEditorInvoker.DisposeTreeNode(text, DialogEventArgsEditorInvoker.DisposeTreeNode(2460), DialogEventArgsEditorInvoker.DisposeTreeNode(2464));
			if (QueueInfoEditorInvoker.DisposeTreeNode(TextFileInfoEditorInvoker.DisposeTreeNode(5908), part)) {
				month = EditorSerializerEditorInvoker.DisposeTreeNode(part);
			}

			part = ConnectionServiceEditorInvoker.DisposeTreeNode(text, DialogEventArgsEditorInvoker.DisposeTreeNode(2468), DialogEventArgsEditorInvoker.DisposeTreeNode(2472));
			if (QueueInfoEditorInvoker.DisposeTreeNode(TextFileInfoEditorInvoker.DisposeTreeNode(5908), part)) {
				day = EditorSerializerEditorInvoker.DisposeTreeNode(part);
			}

			part = ConnectionServiceEditorInvoker.DisposeTreeNode(text, DialogEventArgsEditorInvoker.DisposeTreeNode(2476), DialogEventArgsEditorInvoker.DisposeTreeNode(2480));
			if (QueueInfoEditorInvoker.DisposeTreeNode(TextFileInfoEditorInvoker.DisposeTreeNode(5908), part)) {
				hour = EditorSerializerEditorInvoker.DisposeTreeNode(part);
			}

			part = ConnectionServiceEditorInvoker.DisposeTreeNode(text, DialogEventArgsEditorInvoker.DisposeTreeNode(2484), DialogEventArgsEditorInvoker.DisposeTreeNode(2488));
			if (QueueInfoEditorInvoker.DisposeTreeNode(TextFileInfoEditorInvoker.DisposeTreeNode(5908), part)) {
				minute = EditorSerializerEditorInvoker.DisposeTreeNode(part);
			}

			part = ConnectionServiceEditorInvoker.DisposeTreeNode(text, DialogEventArgsEditorInvoker.DisposeTreeNode(2492), DialogEventArgsEditorInvoker.DisposeTreeNode(2496));
			if (QueueInfoEditorInvoker.DisposeTreeNode(TextFileInfoEditorInvoker.DisposeTreeNode(5908), part)) {
				second = EditorSerializerEditorInvoker.DisposeTreeNode(part);
			}

			part = ConnectionServiceEditorInvoker.DisposeTreeNode(text, DialogEventArgsEditorInvoker.DisposeTreeNode(2500), DialogEventArgsEditorInvoker.DisposeTreeNode(2504));
			if (QueueInfoEditorInvoker.DisposeTreeNode(TextFileInfoEditorInvoker.DisposeTreeNode(5913), part)) {
				millisecond = EditorSerializerEditorInvoker.DisposeTreeNode(part);
			}

			DateTime result = default(DateTime);
			// The fields are combined through ToolbarSetEditorInvoker into result, which then goes
			// through FunctionStreamEditorInvoker just as ToDateTime does.
			ToolbarSetEditorInvoker.DisposeTreeNode(ref result, year, month, day, hour, minute, second, millisecond);
			return FunctionStreamEditorInvoker.DisposeTreeNode(ref result);
		}

		private static ManagementObject FindRelatedObject(string name, ManagementScope scope) {
			ManagementObject source = PaneSettingsEditorInvoker.ChangeAspect(name, scope);
			// Looks up the source object by name, then fetches its related objects using fixed
			// class and role strings plus a flag from slot 2604.
			ManagementObjectCollection related = ViewSetEditorInvoker.DisposeTreeNode(source, TextFileInfoEditorInvoker.DisposeTreeNode(1015), TextFileInfoEditorInvoker.DisposeTreeNode(1074), null, null, TextFileInfoEditorInvoker.DisposeTreeNode(1123), TextFileInfoEditorInvoker.DisposeTreeNode(1146), DialogEventArgsEditorInvoker.DisposeTreeNode(2604) != 0, EmulatorScopeLineSite.nextKeywords);
			ManagementObject found = ToolbarHelperLineSite.nextKeywords;
			ManagementObjectCollection.ManagementObjectEnumerator enumerator = MethodDesignerEditorInvoker.DisposeTreeNode(related);
			try {
				// Only the first related object is taken. When the collection is empty, the method
				// returns the value of ToolbarHelperLineSite.nextKeywords.
				if (StubTokenEditorInvoker.DisposeTreeNode(enumerator)) {
					found = ActionTableLineSite.DisposeTreeNode(DatabaseQueueEditorInvoker.DisposeTreeNode(enumerator));
				}
			} finally {
				if (enumerator != null) {
					DiskQueueEditorInvoker.DisposeTreeNode(enumerator);
				}
			}

			return found;
		}
	}
}
