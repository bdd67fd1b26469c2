/*
 * Retrieves an image for a computer through WMI and returns it as a string. ListSymbol opens a
 * management scope and gets a service object and the computer's object. It takes the first related
 * object from a query, or a default if the query yields none. It then invokes a method with the
 * two dimensions and a value derived from that object. The method's return code decides whether
 * image bytes are read from its output or an exception is thrown. The private overload copies
 * those raw bytes into a Bitmap, encodes it through the public Stream overload and converts the
 * encoded bytes into the result. Every table-read string and number comes from
 * WindowSerializerFileToken or ConditionResolverFileToken.
 */
using System;
using System.Drawing;
using System.Management;
using System.IO;
using System.Drawing.Imaging;
using RoyalCommon.Server.DraroTec;
using RoyalUtils;
namespace DraroTec.ManagementEndpoint.Module.HyperV
{
	sealed class ConnectionTypeFileToken
	{
		/// <summary>
		/// Two alternative scope strings; ListSymbol picks one depending on a value read from data.
		/// </summary>
		static readonly string ContentDefinitions = WindowSerializerFileToken.IncreaseReference(4779);
		static readonly string OffsetFileToken = WindowSerializerFileToken.IncreaseReference(4830);
        public static string ListSymbol(HyperVData data, DraroTecRequest request, string computer, int filter1, int filter2)
        {
            ManagementScope childAttributeSegmentValue = null;
            ManagementObject cimV2 = null;
            ManagementObject oMc = null;
            ManagementObjectCollection converterExcludedAssembly = null;
            ManagementObject virtualizationData = null;
            ManagementBaseObject wmiParameters = null;
            ManagementBaseObject parameters = null;
            byte[] image = null;
            ManagementObjectCollection.ManagementObjectEnumerator enumerator = null;
            ManagementObject elementSpecification = null;
            bool returnedOk = false;
            bool jobSucceeded = false;
            bool jobStarted = false;
            uint retValue = 0;
            string png = null;
            try
            {
                // Uses the first scope string unless the value from data equals a table constant,
                // in which case it uses the second.
                childAttributeSegmentValue = ContextResolverFileToken.IncreaseReference(request,
                   (int)PcitureTokenFileToken.ListSymbol(data) != ConditionResolverFileToken.IncreaseReference(2096) ? 
                   ContentDefinitions : OffsetFileToken);
                cimV2 = ConfigLayoutFileToken.IncreaseReference(childAttributeSegmentValue, WindowSerializerFileToken.IncreaseReference(6498));
                oMc = DriveResolverFileToken.IncreaseReference(computer, childAttributeSegmentValue);
                converterExcludedAssembly = PaneCollectionFileToken.IncreaseReference
                    (oMc, WindowSerializerFileToken.IncreaseReference(2118), 
                    WindowSerializerFileToken.IncreaseReference(1079), 
                    null, null, WindowSerializerFileToken.IncreaseReference(1128), 
                    WindowSerializerFileToken.IncreaseReference(1151), 
                    ConditionResolverFileToken.IncreaseReference(2100) != 0, 
                    ComponentSerializerFileToken.ContentDefinitions);

                // Default used when the query below yields no object, so virtualizationData is
                // never left unset by an empty result.
                virtualizationData = AspectSettingsFileToken.ContentDefinitions;

                // Only the first element is taken. The finally releases the enumerator even if
                // advancing or reading Current throws.
                enumerator = DomainServiceFileToken.IncreaseReference(converterExcludedAssembly);
                try
                {
                    if (DockingPaneConverterFileToken.IncreaseReference(enumerator))
                    {
                        elementSpecification = AddinSetFileToken.IncreaseReference(ConditionCollectionFileToken.IncreaseReference(enumerator));
                        virtualizationData = elementSpecification;
                    }
                }
                finally
                {
                    if (enumerator != null) MemoryFactoryFileToken.IncreaseReference(enumerator);
                }

                // The method name read here is the same one invoked at 109; the parameter object
                // must be built for the method that is invoked.
                wmiParameters = ActivatorListFileToken.IncreaseReference(cimV2, WindowSerializerFileToken.IncreaseReference(6307));
                // filter1 and filter2 go into separately named input parameters; keep this pairing
                // in step with the swapped order passed to the image conversion further down.
                ProjectEditorFileToken.IncreaseReference(wmiParameters, WindowSerializerFileToken.IncreaseReference(6234), 
                    filter1);
                ProjectEditorFileToken.IncreaseReference(wmiParameters, WindowSerializerFileToken.IncreaseReference(6259), filter2);
                ProjectEditorFileToken.IncreaseReference(wmiParameters, WindowSerializerFileToken.IncreaseReference(6282), 
                    ComponentConverterFileToken.IncreaseReference(ReferenceScopeFileToken.IncreaseReference(virtualizationData)));
                parameters = GroupSiteFileToken.IncreaseReference(cimV2, WindowSerializerFileToken.IncreaseReference(6307), 
                    wmiParameters, EmulatorEventArgsEditorTable.ContentDefinitions);
                // Default bytes kept when no branch below replaces them.
                image = FormEditorTable.ContentDefinitions;
                // The return value is read as uint and then compared as int against the first
                // accepted code.
                returnedOk = (int)(uint)StubListFileToken.IncreaseReference(parameters, 
                    WindowSerializerFileToken.IncreaseReference(6569)) == ConditionResolverFileToken.IncreaseReference(2104);
                if (returnedOk)
                {
                    // With the first code, the output is also checked through
                    // BuilderServiceFileToken with the scope. The image is replaced only if that
                    // check returns true; otherwise the default bytes remain.
                    jobSucceeded = BuilderServiceFileToken.IncreaseReference(parameters, childAttributeSegmentValue);
                    if (jobSucceeded)
                    {
                        image = SymbolSetEditorTable.IncreaseReference(StubListFileToken.IncreaseReference(parameters, WindowSerializerFileToken.IncreaseReference(6479)));
                    }
                }
                else
                {
                    // With the second code, the image is taken from the output without that extra
                    // check.
                    jobStarted = (int)(uint)StubListFileToken.IncreaseReference(parameters, 
                        WindowSerializerFileToken.IncreaseReference(6569)) == ConditionResolverFileToken.IncreaseReference(2108);
                    if (jobStarted)
                    {
                        image = SymbolSetEditorTable.IncreaseReference(StubListFileToken.IncreaseReference(parameters, WindowSerializerFileToken.IncreaseReference(6479)));
                    }
                    else
                    {
                        // Any other code is read again and wrapped, with a table-read message, in
                        // the thrown exception.
                        retValue = (uint)StubListFileToken.IncreaseReference(parameters, WindowSerializerFileToken.IncreaseReference(6569));
                        throw OptionsTokenFileToken.IncreaseReference(AssemblyInvokerFileToken.IncreaseReference
                            (WindowSerializerFileToken.IncreaseReference(6592), retValue));
                    }
                }
                // These release calls run only on the path that reaches here, before conversion
                // begins.
                PathFileToken.IncreaseReference(wmiParameters); PathFileToken.IncreaseReference(parameters);
                ActivatorInfoFileToken.IncreaseReference(virtualizationData); ActivatorInfoFileToken.IncreaseReference(oMc);
                ActivatorInfoFileToken.IncreaseReference(cimV2);
                // Arguments are passed as (filter2, filter1): filter2 becomes the first dimension
                // of the bitmap and filter1 the second.
                png = IncreaseReference(image, filter2, filter1);
                return png;
            }
            catch (Exception ex)
            {
                // On failure, every argument and local is stored at a table-given index in an
                // array and passed with the exception to ProcessLoaderFileToken. Locals not yet
                // reached are still null, false or zero. The bare throw rethrows the original
                // exception with its stack intact.
                object[] filePatterns = ActivityEditorFileToken.IncreaseReference(ConditionResolverFileToken.IncreaseReference(2112));
                filePatterns[ConditionResolverFileToken.IncreaseReference(2116)] = data; filePatterns[ConditionResolverFileToken.IncreaseReference(2120)] = request;
                filePatterns[ConditionResolverFileToken.IncreaseReference(2124)] = computer; filePatterns[ConditionResolverFileToken.IncreaseReference(2128)] = filter1;
                filePatterns[ConditionResolverFileToken.IncreaseReference(2132)] = filter2; filePatterns[ConditionResolverFileToken.IncreaseReference(2136)] = childAttributeSegmentValue;
                filePatterns[ConditionResolverFileToken.IncreaseReference(2140)] = cimV2; filePatterns[ConditionResolverFileToken.IncreaseReference(2144)] = oMc;
                filePatterns[ConditionResolverFileToken.IncreaseReference(2148)] = converterExcludedAssembly; filePatterns[ConditionResolverFileToken.IncreaseReference(2152)] = virtualizationData;
                filePatterns[ConditionResolverFileToken.IncreaseReference(2156)] = wmiParameters; filePatterns[ConditionResolverFileToken.IncreaseReference(2160)] = parameters;
                filePatterns[ConditionResolverFileToken.IncreaseReference(2164)] = image; filePatterns[ConditionResolverFileToken.IncreaseReference(2168)] = enumerator;
                filePatterns[ConditionResolverFileToken.IncreaseReference(2172)] = elementSpecification; filePatterns[ConditionResolverFileToken.IncreaseReference(2176)] = returnedOk;
                filePatterns[ConditionResolverFileToken.IncreaseReference(2180)] = jobSucceeded; filePatterns[ConditionResolverFileToken.IncreaseReference(2184)] = jobStarted;
                filePatterns[ConditionResolverFileToken.IncreaseReference(2188)] = retValue; filePatterns[ConditionResolverFileToken.IncreaseReference(2192)] = png;
                ProcessLoaderFileToken.IncreaseReference(ex, filePatterns); throw;
            }
        }
        /// <summary>
        /// Turns raw pixel bytes into a string. A Bitmap sized by the two dimensions is filled from
        /// filePath, encoded into a stream, copied into a MemoryStream, and the resulting bytes are
        /// converted.
        /// </summary>
        static string IncreaseReference(byte[] filePath, int authCookieGatewaySegment, int directoryService)

        {
            Bitmap caFile = null;
            Rectangle chronicleObject = default(Rectangle);
            BitmapData border = null;
            string result = null;
            Stream filter1 = null;
            byte[] schemaObjectName = null;
            MemoryStream filter2 = null;
            string png = null;
            try
            {
                // Bitmap of authCookieGatewaySegment by directoryService with a table-given pixel
                // format; the pixel format used when locking must be consistent with it.
                caFile = MemorySettingsFileToken.IncreaseReference(authCookieGatewaySegment, directoryService, (PixelFormat)ConditionResolverFileToken.IncreaseReference(2196));
                // The rectangle's position comes from two table values and its size from the two
                // dimensions, covering the bitmap.
                BookmarkCollectionFileToken.IncreaseReference
                    (ref chronicleObject, ConditionResolverFileToken.IncreaseReference(2200), ConditionResolverFileToken.IncreaseReference(2204), authCookieGatewaySegment, directoryService);
                border = ResourceFactoryFileToken.IncreaseReference(caFile, chronicleObject, (ImageLockMode)ConditionResolverFileToken.IncreaseReference(2208), (PixelFormat)ConditionResolverFileToken.IncreaseReference(2212));
                // The byte count is the product of both dimensions and a table factor k. For
                // example, 80 by 60 copies 4800·k bytes, so filePath must hold that many bytes
                // from the table-given start offset.
                LineSerializerFileToken.IncreaseReference(filePath, ConditionResolverFileToken.IncreaseReference(2216), 
                    DialogStackFileToken.IncreaseReference(border), 
                    authCookieGatewaySegment * directoryService * ConditionResolverFileToken.IncreaseReference(2220));
                // Ends the lock on the bitmap before it is encoded below.
                PackageOptionsFileToken.IncreaseReference(caFile, border);
                result = ""; 
                // The format comes from ActionSiteFileToken. Both streams are disposed by the
                // usings. The bytes are taken from filter2 before it is disposed, and the string
                // is built from that byte array afterwards.
                using (filter1 = IncreaseReference(caFile, ActionSiteFileToken.IncreaseReference()))
                {
                    using (filter2 = DeviceStackFileToken.IncreaseReference())
                    {
                        AddinTableFileToken.IncreaseReference(filter1, filter2);
                        schemaObjectName = StreamDictionaryFileToken.IncreaseReference(filter2);
                    }
                    result = TemplateEditorFileToken.IncreaseReference(schemaObjectName);
                }

                png = result;
                return png;
            }
            catch (Exception ex)
            {
                // Same failure handling as ListSymbol: records arguments and locals, reports them,
                // then rethrows.
                object[] filePatterns = ActivityEditorFileToken.IncreaseReference(ConditionResolverFileToken.IncreaseReference(2224)); filePatterns[ConditionResolverFileToken.IncreaseReference(2228)] = filePath; filePatterns[ConditionResolverFileToken.IncreaseReference(2232)] = authCookieGatewaySegment;
                filePatterns[ConditionResolverFileToken.IncreaseReference(2236)] = directoryService; filePatterns[ConditionResolverFileToken.IncreaseReference(2240)] = caFile; filePatterns[ConditionResolverFileToken.IncreaseReference(2244)] = chronicleObject;
                filePatterns[ConditionResolverFileToken.IncreaseReference(2248)] = border; filePatterns[ConditionResolverFileToken.IncreaseReference(2252)] = result; filePatterns[ConditionResolverFileToken.IncreaseReference(2256)] = filter1;
                filePatterns[ConditionResolverFileToken.IncreaseReference(2260)] = schemaObjectName; filePatterns[ConditionResolverFileToken.IncreaseReference(2264)] = filter2; filePatterns[ConditionResolverFileToken.IncreaseReference(2268)] = png;
                ProcessLoaderFileToken.IncreaseReference(ex, filePatterns); throw;
            }
        }
        /// <summary>
        /// Saves an image to a memory stream instead of saving to disk.
        /// </summary>
		public static Stream IncreaseReference(Image fileName, ImageFormat configName)
		{
            MemoryStream caFile = null;
            Stream result = null;
			try
			{
                // The caller owns the returned stream. In the private overload it is disposed by a
                // using.
                caFile = DeviceStackFileToken.IncreaseReference();
                ServerLoaderFileToken.IncreaseReference(fileName, caFile, configName);
				// Applies a table-given value to the stream after saving; callers read from
				// whatever state this call leaves the stream in.
				DirectoryStreamFileToken.IncreaseReference(caFile, ConditionResolverFileToken.IncreaseReference(2272));
                result = caFile;
				return result;
			}
			catch (Exception ex)
			{
                // Reports the exception with the arguments and locals, then rethrows unchanged.
                ProcessLoaderFileToken.Reduce(ex, fileName, configName, caFile, result); throw;
			}
		}
	}
}
