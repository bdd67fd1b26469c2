/*
 * Produces a string-encoded image of a named virtual machine, taken from a raw pixel buffer
 * returned by a WMI method call. ListSymbol picks one of two scope strings and connects. It then
 * finds the management service and the machine, takes the first settings object from a related
 * collection, and invokes the method with height, width and a value derived from those settings.
 * The private overload copies the returned pixels into a Bitmap. The public overload saves that
 * Bitmap into a memory stream, whose bytes a helper turns into the returned string. Each method
 * hands the exception and its arguments and locals to ProcessLoaderFileToken before rethrowing.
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
		/// Both scope strings are decoded once, when the class is first used, and ListSymbol
		/// chooses between them on every call.
		/// </summary>
		static readonly string legacyScope = WindowSerializerFileToken.IncreaseReference(4779);
		static readonly string currentScope = WindowSerializerFileToken.IncreaseReference(4830);
        /// <summary>
        /// The height and width given here go both to the WMI call and to the bitmap builder, so
        /// the returned buffer must be laid out for exactly those dimensions.
        /// </summary>
        public static string ListSymbol(HyperVData data, DraroTecRequest request, string virtualMachineName, int height, int width)
        {
            ManagementScope scope = null;
            ManagementObject managementService = null;
            ManagementObject virtualMachine = null;
            ManagementObjectCollection settingsCollection = null;
            ManagementObject settings = null;
            ManagementBaseObject inParams = null;
            ManagementBaseObject outParams = null;
            byte[] image = null;
            ManagementObjectCollection.ManagementObjectEnumerator enumerator = null;
            ManagementObject current = null;
            bool returnedOk = false;
            bool jobSucceeded = false;
            bool jobStarted = false;
            uint retValue = 0;
            string png = null;
            try
            {
                // currentScope is used only when the integer derived from data equals the table
                // constant at 2096; any other value selects legacyScope.
                scope = ContextResolverFileToken.IncreaseReference(request,
                   (int)PcitureTokenFileToken.ListSymbol(data) != ConditionResolverFileToken.IncreaseReference(2096) ? 
                   legacyScope : currentScope);
                managementService = ConfigLayoutFileToken.IncreaseReference(scope, WindowSerializerFileToken.IncreaseReference(6498));
                virtualMachine = DriveResolverFileToken.IncreaseReference(virtualMachineName, scope);
                settingsCollection = PaneCollectionFileToken.IncreaseReference
                    (virtualMachine, WindowSerializerFileToken.IncreaseReference(2118), 
                    WindowSerializerFileToken.IncreaseReference(1079), 
                    null, null, WindowSerializerFileToken.IncreaseReference(1128), 
                    WindowSerializerFileToken.IncreaseReference(1151), 
                    ConditionResolverFileToken.IncreaseReference(2100) != 0, 
                    ComponentSerializerFileToken.ContentDefinitions);

                // settings keeps this default unless the collection yields at least one element;
                // only the first element is used and any later ones are ignored.
                settings = AspectSettingsFileToken.ContentDefinitions;

                enumerator = DomainServiceFileToken.IncreaseReference(settingsCollection);
                try
                {
                    if (DockingPaneConverterFileToken.IncreaseReference(enumerator))
                    {
                        current = AddinSetFileToken.IncreaseReference(ConditionCollectionFileToken.IncreaseReference(enumerator));
                        settings = current;
                    }
                }
                finally
                {
                    // The finally releases the enumerator even when reading the first element
                    // throws.
                    if (enumerator != null) MemoryFactoryFileToken.IncreaseReference(enumerator);
                }

                inParams = ActivatorListFileToken.IncreaseReference(managementService, WindowSerializerFileToken.IncreaseReference(6307));
                // Height and width are written into the input parameters before the
                // settings-derived value; all three must be set before the method is invoked.
                ProjectEditorFileToken.IncreaseReference(inParams, WindowSerializerFileToken.IncreaseReference(6234), 
                    height);
                ProjectEditorFileToken.IncreaseReference(inParams, WindowSerializerFileToken.IncreaseReference(6259), width);
                ProjectEditorFileToken.IncreaseReference(inParams, WindowSerializerFileToken.IncreaseReference(6282), 
                    ComponentConverterFileToken.IncreaseReference(ReferenceScopeFileToken.IncreaseReference(settings)));
                outParams = GroupSiteFileToken.IncreaseReference(managementService, WindowSerializerFileToken.IncreaseReference(6307), 
                    inParams, EmulatorEventArgsEditorTable.ContentDefinitions);
                // image keeps this default whenever neither accepted return code leads to reading
                // the output property.
                image = FormEditorTable.ContentDefinitions;
                // The return value is read as uint and cast to int before the comparison, so codes
                // above Int32.MaxValue compare by bit pattern with the table constant.
                returnedOk = (int)(uint)StubListFileToken.IncreaseReference(outParams, 
                    WindowSerializerFileToken.IncreaseReference(6569)) == ConditionResolverFileToken.IncreaseReference(2104);
                if (returnedOk)
                {
                    // For the first accepted code, the output is read only when
                    // BuilderServiceFileToken reports success for outParams in this scope.
                    jobSucceeded = BuilderServiceFileToken.IncreaseReference(outParams, scope);
                    if (jobSucceeded)
                    {
                        image = SymbolSetEditorTable.IncreaseReference(StubListFileToken.IncreaseReference(outParams, WindowSerializerFileToken.IncreaseReference(6479)));
                    }
                }
                else
                {
                    // For a second accepted code, the output property is read directly, without
                    // the BuilderServiceFileToken check.
                    jobStarted = (int)(uint)StubListFileToken.IncreaseReference(outParams, 
                        WindowSerializerFileToken.IncreaseReference(6569)) == ConditionResolverFileToken.IncreaseReference(2108);
                    if (jobStarted)
                    {
                        image = SymbolSetEditorTable.IncreaseReference(StubListFileToken.IncreaseReference(outParams, WindowSerializerFileToken.IncreaseReference(6479)));
                    }
                    else
                    {
                        // Any other code is read again as uint and put into the thrown exception's
                        // message, so the caller sees the numeric code.
                        retValue = (uint)StubListFileToken.IncreaseReference(outParams, WindowSerializerFileToken.IncreaseReference(6569));
                        throw OptionsTokenFileToken.IncreaseReference(AssemblyInvokerFileToken.IncreaseReference
                            (WindowSerializerFileToken.IncreaseReference(6592), retValue));
                    }
                }
                // These release calls run only on the normal path, before conversion; if any
                // earlier step throws, control jumps to the catch instead.
                PathFileToken.IncreaseReference(inParams); PathFileToken.IncreaseReference(outParams);
                ActivatorInfoFileToken.IncreaseReference(settings); ActivatorInfoFileToken.IncreaseReference(virtualMachine);
                ActivatorInfoFileToken.IncreaseReference(managementService);
                // The private overload turns the pixel buffer into the returned string.
                png = IncreaseReference(image, width, height);
                return png;
            }
            catch (Exception ex)
            {
                // The diagnostic array's size and every slot index come from the table, and all
                // arguments and locals, including partial results, are stored in it.
                // ProcessLoaderFileToken receives the array with the exception, and the bare throw
                // rethrows the original exception with its stack trace kept.
                object[] values = ActivityEditorFileToken.IncreaseReference(ConditionResolverFileToken.IncreaseReference(2112));
                values[ConditionResolverFileToken.IncreaseReference(2116)] = data; values[ConditionResolverFileToken.IncreaseReference(2120)] = request;
                values[ConditionResolverFileToken.IncreaseReference(2124)] = virtualMachineName; values[ConditionResolverFileToken.IncreaseReference(2128)] = height;
                values[ConditionResolverFileToken.IncreaseReference(2132)] = width; values[ConditionResolverFileToken.IncreaseReference(2136)] = scope;
                values[ConditionResolverFileToken.IncreaseReference(2140)] = managementService; values[ConditionResolverFileToken.IncreaseReference(2144)] = virtualMachine;
                values[ConditionResolverFileToken.IncreaseReference(2148)] = settingsCollection; values[ConditionResolverFileToken.IncreaseReference(2152)] = settings;
                values[ConditionResolverFileToken.IncreaseReference(2156)] = inParams; values[ConditionResolverFileToken.IncreaseReference(2160)] = outParams;
                values[ConditionResolverFileToken.IncreaseReference(2164)] = image; values[ConditionResolverFileToken.IncreaseReference(2168)] = enumerator;
                values[ConditionResolverFileToken.IncreaseReference(2172)] = current; values[ConditionResolverFileToken.IncreaseReference(2176)] = returnedOk;
                values[ConditionResolverFileToken.IncreaseReference(2180)] = jobSucceeded; values[ConditionResolverFileToken.IncreaseReference(2184)] = jobStarted;
                values[ConditionResolverFileToken.IncreaseReference(2188)] = retValue; values[ConditionResolverFileToken.IncreaseReference(2192)] = png;
                ProcessLoaderFileToken.IncreaseReference(ex, values); throw;
            }
        }
        /// <summary>
        /// Builds a width by height Bitmap in a pixel format taken from the table and locks a
        /// rectangle whose origin and size come from the table and the arguments. It copies the raw
        /// bytes into the locked memory, then encodes the image through the public overload.
        /// </summary>
        static string IncreaseReference(byte[] pixelData, int width, int height)

        {
            Bitmap bitmap = null;
            Rectangle bounds = default(Rectangle);
            BitmapData bitmapData = null;
            string result = null;
            Stream imageStream = null;
            byte[] imageBytes = null;
            MemoryStream buffer = null;
            string png = null;
            try
            {
                bitmap = MemorySettingsFileToken.IncreaseReference(width, height, (PixelFormat)ConditionResolverFileToken.IncreaseReference(2196));
                BookmarkCollectionFileToken.IncreaseReference
                    (ref bounds, ConditionResolverFileToken.IncreaseReference(2200), ConditionResolverFileToken.IncreaseReference(2204), width, height);
                bitmapData = ResourceFactoryFileToken.IncreaseReference(bitmap, bounds, (ImageLockMode)ConditionResolverFileToken.IncreaseReference(2208), (PixelFormat)ConditionResolverFileToken.IncreaseReference(2212));
                // The byte count is width times height times the constant at 2220. For example,
                // with 80 by 60 and a constant k, 4800k bytes are copied, starting at the
                // table-given offset in pixelData, so pixelData must hold at least that offset
                // plus the count.
                LineSerializerFileToken.IncreaseReference(pixelData, ConditionResolverFileToken.IncreaseReference(2216), 
                    DialogStackFileToken.IncreaseReference(bitmapData), 
                    width * height * ConditionResolverFileToken.IncreaseReference(2220));
                // The bitmap and its lock data go back to a helper before the image is saved, and
                // this happens after the pixel copy.
                PackageOptionsFileToken.IncreaseReference(bitmap, bitmapData);
                result = ""; 
                // The using blocks dispose both the encoded stream and the copy buffer. imageBytes
                // is taken before the buffer is disposed, so the conversion on the next step never
                // touches a closed stream.
                using (imageStream = IncreaseReference(bitmap, ActionSiteFileToken.IncreaseReference()))
                {
                    using (buffer = DeviceStackFileToken.IncreaseReference())
                    {
                        AddinTableFileToken.IncreaseReference(imageStream, buffer);
                        imageBytes = StreamDictionaryFileToken.IncreaseReference(buffer);
                    }
                    result = TemplateEditorFileToken.IncreaseReference(imageBytes);
                }

                png = result;
                return png;
            }
            catch (Exception ex)
            {
                // Records pixelData, the dimensions and every partial result, at table-given
                // indexes, for ProcessLoaderFileToken, then rethrows the original exception.
                object[] values = ActivityEditorFileToken.IncreaseReference(ConditionResolverFileToken.IncreaseReference(2224)); values[ConditionResolverFileToken.IncreaseReference(2228)] = pixelData; values[ConditionResolverFileToken.IncreaseReference(2232)] = width;
                values[ConditionResolverFileToken.IncreaseReference(2236)] = height; values[ConditionResolverFileToken.IncreaseReference(2240)] = bitmap; values[ConditionResolverFileToken.IncreaseReference(2244)] = bounds;
                values[ConditionResolverFileToken.IncreaseReference(2248)] = bitmapData; values[ConditionResolverFileToken.IncreaseReference(2252)] = result; values[ConditionResolverFileToken.IncreaseReference(2256)] = imageStream;
                values[ConditionResolverFileToken.IncreaseReference(2260)] = imageBytes; values[ConditionResolverFileToken.IncreaseReference(2264)] = buffer; values[ConditionResolverFileToken.IncreaseReference(2268)] = png;
                ProcessLoaderFileToken.IncreaseReference(ex, values); throw;
            }
        }
        /// <summary>
        /// Saves an image to a memory stream instead of saving to disk.
        /// </summary>
		public static Stream IncreaseReference(Image image, ImageFormat format)
		{
            MemoryStream stream = null;
            Stream result = null;
			try
			{
                stream = DeviceStackFileToken.IncreaseReference();
                ServerLoaderFileToken.IncreaseReference(image, stream, format);
				// DirectoryStreamFileToken receives the stream and a table constant before it is
				// returned. The caller owns the returned stream and disposes it, as the private
				// overload does with using.
				DirectoryStreamFileToken.IncreaseReference(stream, ConditionResolverFileToken.IncreaseReference(2272));
                result = stream;
				return result;
			}
			catch (Exception ex)
			{
                // Reduce receives the exception, both arguments and the partially built stream
                // before the original exception is rethrown.
                ProcessLoaderFileToken.Reduce(ex, image, format, stream, result); throw;
			}
		}
	}
}
