using DraroTec.ManagementEndpoint.Module.Helper;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    using CytaTro.Server.DraroTec;
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Management;

    internal sealed class VirtualMachineThumbnail
    {
        private static readonly string primaryScopePath = TextFileInfoEditorInvoker.DisposeTreeNode(5920);
        private static readonly string alternateScopePath = TextFileInfoEditorInvoker.DisposeTreeNode(5971);

        public VirtualMachineThumbnail()
        {
        }

        public static string GetThumbnail(FileEditorInvoker hostVersion, CytaTro.Server.DraroTec.DraroTecRequest request, string virtualMachineName, int height, int width)
        {
            ManagementScope scope = null;
            ManagementObject managementService = null, virtualMachine = null;
            ManagementObjectCollection settingsCollection = null;
            ManagementObject settings = null;
            ManagementBaseObject inParams = null, outParams = null;
            byte[] imageData = null;
            ManagementObjectCollection.ManagementObjectEnumerator enumerator = null;
            ManagementObject current = null;
            bool succeeded = false, jobCompleted = false, jobStarted = false;
            uint returnValue = 0;
            string result = null;

            try
            {
                scope = DraroTec.ManagementEndpoint.Module.Helper.DockingPaneListEditorInvoker.DisposeTreeNode(request, (int)DockingPaneTableEditorInvoker.InsertTemplate(hostVersion) != ConstantTable.GetInt32(2764) ? VirtualMachineThumbnail.primaryScopePath : VirtualMachineThumbnail.alternateScopePath);
                managementService = PaneSettingsEditorInvoker.DisposeTreeNode(scope, TextFileInfoEditorInvoker.DisposeTreeNode(3143));
                virtualMachine = PaneSettingsEditorInvoker.ChangeAspect(virtualMachineName, scope);

                settingsCollection = ViewSetEditorInvoker.DisposeTreeNode(virtualMachine, TextFileInfoEditorInvoker.DisposeTreeNode(2113), TextFileInfoEditorInvoker.DisposeTreeNode(1074), null, null, TextFileInfoEditorInvoker.DisposeTreeNode(1123), TextFileInfoEditorInvoker.DisposeTreeNode(1146), ConstantTable.GetInt32(2768) != 0, EmulatorScopeLineSite.nextKeywords);
                settings = ToolbarHelperLineSite.nextKeywords;

                enumerator = MethodDesignerEditorInvoker.DisposeTreeNode(settingsCollection);
                try
                {
                    while (StubTokenEditorInvoker.DisposeTreeNode(enumerator))
                    {
                        current = ActionTableLineSite.DisposeTreeNode(DatabaseQueueEditorInvoker.DisposeTreeNode(enumerator));
                        settings = current;
                        break;
                    }
                }
                finally
                {
                    if (enumerator != null) DiskQueueEditorInvoker.DisposeTreeNode(enumerator);
                }

                inParams = AddinInfoEditorInvoker.DisposeTreeNode(managementService, TextFileInfoEditorInvoker.DisposeTreeNode(7440));
                RegistryResolverEditorInvoker.DisposeTreeNode(inParams, TextFileInfoEditorInvoker.DisposeTreeNode(7367), height);
                RegistryResolverEditorInvoker.DisposeTreeNode(inParams, TextFileInfoEditorInvoker.DisposeTreeNode(7392), width);
                RegistryResolverEditorInvoker.DisposeTreeNode(inParams, TextFileInfoEditorInvoker.DisposeTreeNode(7415), AddinTreeEditorInvoker.DisposeTreeNode(PluginServiceEditorInvoker.DisposeTreeNode(settings)));
                outParams = VectorCollectionEditorInvoker.DisposeTreeNode(managementService, TextFileInfoEditorInvoker.DisposeTreeNode(7440), inParams, PcitureProviderLineSite.nextKeywords);
                imageData = ActivatorEditorLineSite.nextKeywords;
                succeeded = ((int)(uint)ViewTreeEditorInvoker.DisposeTreeNode(outParams, TextFileInfoEditorInvoker.DisposeTreeNode(3298)) == ConstantTable.GetInt32(2772));

                if (succeeded)
                {
                    jobCompleted = PaneSettingsEditorInvoker.DisposeTreeNode(outParams, scope);

                    if (jobCompleted)
                    {
                        imageData = VectorSettingsLineSite.DisposeTreeNode(ViewTreeEditorInvoker.DisposeTreeNode(outParams, TextFileInfoEditorInvoker.DisposeTreeNode(7612)));
                    }
                }
                else
                {
                    jobStarted = ((int)(uint)ViewTreeEditorInvoker.DisposeTreeNode(outParams, TextFileInfoEditorInvoker.DisposeTreeNode(3298)) == ConstantTable.GetInt32(2776));

                    if (jobStarted)
                    {
                        imageData = VectorSettingsLineSite.DisposeTreeNode(ViewTreeEditorInvoker.DisposeTreeNode(outParams, TextFileInfoEditorInvoker.DisposeTreeNode(7612)));
                    }
                    else
                    {
                        returnValue = (uint)ViewTreeEditorInvoker.DisposeTreeNode(outParams, TextFileInfoEditorInvoker.DisposeTreeNode(3298));
                        throw OptionsSettingsEditorInvoker.DisposeTreeNode(SolutionTokenEditorInvoker.DisposeTreeNode(TextFileInfoEditorInvoker.DisposeTreeNode(7631), returnValue));
                    }
                }

                ClientContextEditorInvoker.DisposeTreeNode(inParams);
                ClientContextEditorInvoker.DisposeTreeNode(outParams);
                FileTreeEditorInvoker.DisposeTreeNode(settings);
                FileTreeEditorInvoker.DisposeTreeNode(virtualMachine);
                FileTreeEditorInvoker.DisposeTreeNode(managementService);
                result = ConvertToBase64Image(imageData, width, height);
                return result;
            }
            catch (Exception ex)
            {
                object[] values = RegistrySerializerLineSite.DisposeTreeNode(ConstantTable.GetInt32(2780));
                values[ConstantTable.GetInt32(2784)] = hostVersion;
                values[ConstantTable.GetInt32(2788)] = request;
                values[ConstantTable.GetInt32(2792)] = virtualMachineName;
                values[ConstantTable.GetInt32(2796)] = height;
                values[ConstantTable.GetInt32(2800)] = width;
                values[ConstantTable.GetInt32(2804)] = scope;
                values[ConstantTable.GetInt32(2808)] = managementService;
                values[ConstantTable.GetInt32(2812)] = virtualMachine;
                values[ConstantTable.GetInt32(2816)] = settingsCollection;
                values[ConstantTable.GetInt32(2820)] = settings;
                values[ConstantTable.GetInt32(2824)] = inParams;
                values[ConstantTable.GetInt32(2828)] = outParams;
                values[ConstantTable.GetInt32(2832)] = imageData;
                values[ConstantTable.GetInt32(2836)] = enumerator;
                values[ConstantTable.GetInt32(2840)] = current;
                values[ConstantTable.GetInt32(2844)] = succeeded;
                values[ConstantTable.GetInt32(2848)] = jobCompleted;
                values[ConstantTable.GetInt32(2852)] = jobStarted;
                values[ConstantTable.GetInt32(2856)] = returnValue;
                values[ConstantTable.GetInt32(2860)] = result;
                DeviceDictionaryEditorInvoker.DisposeTreeNode(ex, values);
                throw;
            }
        }

        private static string ConvertToBase64Image(byte[] pixelData, int width, int height)
        {
            Bitmap bitmap = null;
            Rectangle bounds = default(Rectangle);
            BitmapData bitmapData = null;
            string encoded = null;
            Stream imageStream = null;
            byte[] imageBytes = null;
            MemoryStream buffer = null;
            string result = null;

            try
            {
                bitmap = SelectionInvokerEditorInvoker.DisposeTreeNode(width, height, (PixelFormat)ConstantTable.GetInt32(2864));
                QueueCollectionEditorInvoker.DisposeTreeNode(ref bounds, ConstantTable.GetInt32(2868), ConstantTable.GetInt32(2872), width, height);
                bitmapData = AddinSerializerEditorInvoker.DisposeTreeNode(bitmap, bounds, (ImageLockMode)ConstantTable.GetInt32(2876), (PixelFormat)ConstantTable.GetInt32(2880));
                NodeTokenEditorInvoker.DisposeTreeNode(pixelData, ConstantTable.GetInt32(2884), StreamSerializerEditorInvoker.DisposeTreeNode(bitmapData), width * height * ConstantTable.GetInt32(2888));
                MethodSerializerEditorInvoker.DisposeTreeNode(bitmap, bitmapData);
                encoded = "";
                imageStream = ToStream(bitmap, ImageFactoryEditorInvoker.DisposeTreeNode());

                try
                {
                    buffer = BitmapSiteEditorInvoker.DisposeTreeNode();

                    try
                    {
                        ActivatorProviderEditorInvoker.DisposeTreeNode(imageStream, buffer);
                        imageBytes = ToolbarDesignerEditorInvoker.DisposeTreeNode(buffer);
                    }
                    finally
                    {
                        if (buffer != null) DiskQueueEditorInvoker.DisposeTreeNode(buffer);
                    }

                    encoded = ConnectionSerializerEditorInvoker.DisposeTreeNode(imageBytes);
                }
                finally
                {
                    if (imageStream != null)
                    {
                        DiskQueueEditorInvoker.DisposeTreeNode(imageStream);
                    }
                }

                result = encoded;
                return result;
            }
            catch (Exception ex)
            {
                object[] values = RegistrySerializerLineSite.DisposeTreeNode(ConstantTable.GetInt32(2892));
                values[ConstantTable.GetInt32(2896)] = pixelData;
                values[ConstantTable.GetInt32(2900)] = width;
                values[ConstantTable.GetInt32(2904)] = height;
                values[ConstantTable.GetInt32(2908)] = bitmap;
                values[ConstantTable.GetInt32(2912)] = bounds;
                values[ConstantTable.GetInt32(2916)] = bitmapData;
                values[ConstantTable.GetInt32(2920)] = encoded;
                values[ConstantTable.GetInt32(2924)] = imageStream;
                values[ConstantTable.GetInt32(2928)] = imageBytes;
                values[ConstantTable.GetInt32(2932)] = buffer;
                values[ConstantTable.GetInt32(2936)] = result;
                DeviceDictionaryEditorInvoker.DisposeTreeNode(ex, values);
                throw;
            }
        }

        public static Stream ToStream(System.Drawing.Image image, ImageFormat format)
        {
            MemoryStream stream = null;
            Stream result = null;

            try
            {
                stream = BitmapSiteEditorInvoker.DisposeTreeNode();
                EditorListEditorInvoker.DisposeTreeNode(image, stream, format);
                ComponentScopeEditorInvoker.DisposeTreeNode(stream, ConstantTable.GetInt32(2940));
                result = stream;
                return result;
            }
            catch (Exception ex)
            {
                DeviceDictionaryEditorInvoker.QuoteRegistry(ex, image, format, stream, result); throw;
            }
        }
    }
}
