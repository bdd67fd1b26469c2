using DraroTec.ManagementEndpoint.Module.Helper;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    using System;
    using System.Collections.Generic;
    using CytaTro.Server.DraroTec;
    using CytaTro.Server.DraroTec.Desktop;
    using DraroTec.ManagementEndpoint.Desktop;
    using DraroTec.ManagementEndpoint.Modules;

    public sealed class HyperVModule : ActivatorLoaderProjectHelper
    {
        public static readonly string ModuleName = TextFileInfoEditorInvoker.DisposeTreeNode(9137);
        private static readonly string ActionArgumentName = TextFileInfoEditorInvoker.DisposeTreeNode(9174);
        public static readonly string TargetArgumentName = TextFileInfoEditorInvoker.DisposeTreeNode(9203);
        public static readonly string DescriptionText = TextFileInfoEditorInvoker.DisposeTreeNode(9236);

        public HyperVModule()
        {
            SymbolFactoryEditorInvoker.DisposeTreeNode(PackageHelperEditorInvoker.DisposeTreeNode(this), new DraroTec.ManagementEndpoint.Modules.ProjectSiteProjectHelper(ActionArgumentName, ConstantTable.GetInt32(3492) != 0, TextFileInfoEditorInvoker.DisposeTreeNode(8849), ConstantTable.GetInt32(3496) != 0));
            SymbolFactoryEditorInvoker.DisposeTreeNode(PackageHelperEditorInvoker.DisposeTreeNode(this), new DraroTec.ManagementEndpoint.Modules.ProjectSiteProjectHelper(TargetArgumentName, TextFileInfoEditorInvoker.DisposeTreeNode(8858), ConstantTable.GetInt32(3500) != 0, TextFileInfoEditorInvoker.DisposeTreeNode(8604), ConstantTable.GetInt32(3504) != 0));
            SymbolFactoryEditorInvoker.DisposeTreeNode(PackageHelperEditorInvoker.DisposeTreeNode(this), new DraroTec.ManagementEndpoint.Modules.ProjectSiteProjectHelper(DescriptionText, TextFileInfoEditorInvoker.DisposeTreeNode(9072), ConstantTable.GetInt32(3508) != 0, "", ConstantTable.GetInt32(3512) != 0));
        }

        public override string Name
        {
            get
            {
                string name = null;
                try
                {
                    name = ModuleName;
                    return name;
                }
                catch (Exception ex) { DeviceDictionaryEditorInvoker.AllocateComponent(ex, this, name); throw; }
            }
        }

        private string DescribeItem(CytaTro.Server.DraroTec.Desktop.MenuItemLoader item)
        {
            string message = null;
            Exception error = null;
            string result = null;

            try
            {
                message = "";

                try
                {
                    message = FormQueueEditorInvoker.DisposeTreeNode(TextFileInfoEditorInvoker.DisposeTreeNode(8110), TreeNodeTokenLineSite.DisposeTreeNode(item.InsertTemplate()));
                }
                catch (Exception innerEx)
                {
                    error = innerEx;
                }

                result = message;
                return result;
            }
            catch (Exception ex) { DeviceDictionaryEditorInvoker.ChangeAspect(ex, this, item, message, error, result); throw; }
        }

        private string GetStatusText(FileEditorInvoker.TextFileStreamEditorInvoker status)
        {
            FileEditorInvoker.TextFileStreamEditorInvoker value = default(FileEditorInvoker.TextFileStreamEditorInvoker);
            string text = null;

            try
            {
                value = status;

                switch (value)
                {
                    case FileEditorInvoker.TextFileStreamEditorInvoker.nextKeywords: text = TextFileInfoEditorInvoker.DisposeTreeNode(8604); break;
                    case FileEditorInvoker.TextFileStreamEditorInvoker.childCategory: text = TextFileInfoEditorInvoker.DisposeTreeNode(7700); break;
                    case FileEditorInvoker.TextFileStreamEditorInvoker.wrapper: text = TextFileInfoEditorInvoker.DisposeTreeNode(7703); break;
                    default: throw OptionsSettingsEditorInvoker.DisposeTreeNode(TextFileInfoEditorInvoker.DisposeTreeNode(8607));
                }

                return text;
            }
            catch (Exception ex) { DeviceDictionaryEditorInvoker.QuoteRegistry(ex, this, status, value, text); throw; }
        }

        private List<PluginSettingsEditorInvoker> QueryVirtualMachines(string command, CytaTro.Server.DraroTec.DraroTecRequest request)
        {
            string commandText = null;
            CytaTro.Server.DraroTec.DraroTecRequest forwardedRequest = null;
            PackageDictionaryEditorInvoker client = null;
            CytaTro.Server.DraroTec.DraroTecResponse response = null;
            CytaTro.Server.DraroTec.DraroTecSingleResponse singleResponse = null;
            List<PluginSettingsEditorInvoker> machines = null;
            bool failed = false;
            List<CytaTro.Utils.RUDataRow>.Enumerator rows = default(List<CytaTro.Utils.RUDataRow>.Enumerator);
            CytaTro.Utils.RUDataRow row = null;
            PluginSettingsEditorInvoker machine = null;
            List<PluginSettingsEditorInvoker> result = null;

            try
            {
                commandText = AssistantTokenLineSite.DisposeTreeNode();
                commandText = GroupCollectionEditorInvoker.DisposeTreeNode(commandText, TextFileInfoEditorInvoker.DisposeTreeNode(8658), command);
                forwardedRequest = EmulatorTreeLineSite.DisposeTreeNode();
                ReferenceScopeLineSite.DisposeTreeNode(forwardedRequest, ProcessCollectionLineSite.DisposeTreeNode(request));
                ToolbarOptionsLineSite.DisposeTreeNode(forwardedRequest, SolutionSetLineSite.DisposeTreeNode(request));
                FileDictionaryLineSite.DisposeTreeNode(forwardedRequest, EmulatorOptionsEditorInvoker.DisposeTreeNode(request));
                EditorTableLineSite.DisposeTreeNode(forwardedRequest, ActivityOptionsEditorInvoker.DisposeTreeNode(request));
                SymbolCollectionLineSite.DisposeTreeNode(forwardedRequest, ViewFactoryEditorInvoker.DisposeTreeNode(request));
                DirectoryAttributeLineSite.DisposeTreeNode(forwardedRequest, NodeServiceLineSite.DisposeTreeNode(request));
                ToolbarScopeLineSite.DisposeTreeNode(forwardedRequest, ControlLineSite.DisposeTreeNode(request));
                AspectTreeLineSite.DisposeTreeNode(forwardedRequest, MemoryDictionaryLineSite.DisposeTreeNode(request));
                WindowLineSite.DisposeTreeNode(forwardedRequest, AddinDesignerLineSite.DisposeTreeNode(request));
                StreamDesignerLineSite.DisposeTreeNode(forwardedRequest, DeviceFactoryLineSite.DisposeTreeNode(request));
                AspectTableLineSite.DisposeTreeNode(forwardedRequest, PaneListLineSite.DisposeTreeNode(request));
                ToolbarConverterLineSite.DisposeTreeNode(forwardedRequest, ViewListLineSite.DisposeTreeNode(request));
                StreamTypeLineSite.DisposeTreeNode(forwardedRequest, ProcessSiteLineSite.DisposeTreeNode(request));
                QueueInvokerLineSite.DisposeTreeNode(forwardedRequest, ControlProviderLineSite.DisposeTreeNode(request));
                IconSetLineSite.DisposeTreeNode(forwardedRequest, ConstantTable.GetInt32(3416) != 0);
                QueueScopeLineSite.DisposeTreeNode(forwardedRequest, TextFileInfoEditorInvoker.DisposeTreeNode(8699));
                VectorTableLineSite.DisposeTreeNode(ServerProviderLineSite.DisposeTreeNode(forwardedRequest), TextFileInfoEditorInvoker.DisposeTreeNode(8788), commandText);
                AspectDesignerLineSite.DisposeTreeNode(forwardedRequest, TextFileInfoEditorInvoker.DisposeTreeNode(8801));
                EmulatorEventArgsLineSite.DisposeTreeNode(forwardedRequest, ComponentAttributeLineSite.DisposeTreeNode(request));
                NetworkQueueLineSite.DisposeTreeNode(forwardedRequest, ControlContextEditorInvoker.DisposeTreeNode(request));
                PcitureTypeLineSite.DisposeTreeNode(forwardedRequest, ImageTokenLineSite.DisposeTreeNode(request));
                client = new PackageDictionaryEditorInvoker();
                response = BookmarkEditorLineSite.DisposeTreeNode();
                singleResponse = client.DisposeTreeNode(forwardedRequest, response);
                machines = DiskListLineSite.DisposeTreeNode();
                failed = ((object)singleResponse == (object)ConfigEditorLineSite.nextKeywords);
                if (failed)
                {
                    throw OptionsSettingsEditorInvoker.DisposeTreeNode(ContextFactoryLineSite.DisposeTreeNode(PcitureConverterLineSite.DisposeTreeNode(response)));
                }

                rows = ContextStreamLineSite.DisposeTreeNode(SymbolInfoLineSite.DisposeTreeNode(SymbolListLineSite.DisposeTreeNode(GroupStackLineSite.DisposeTreeNode(PcitureStreamLineSite.DisposeTreeNode(singleResponse)), TextFileInfoEditorInvoker.DisposeTreeNode(8836))));

                try
                {
                    while (DomainSetLineSite.DisposeTreeNode(ref rows))
                    {
                        row = ServerResolverLineSite.DisposeTreeNode(ref rows);
                        machine = new PluginSettingsEditorInvoker();
                        MethodProviderLineSite.DisposeTreeNode(machine, XmlFileTokenEditorInvoker.DisposeTreeNode(MenuItemCollectionLineSite.DisposeTreeNode(row, ConstantTable.GetInt32(3420))));
                        VectorLoaderLineSite.DisposeTreeNode(machine, XmlFileTokenEditorInvoker.DisposeTreeNode(MenuItemCollectionLineSite.DisposeTreeNode(row, ConstantTable.GetInt32(3424))));
                        MenuProviderLineSite.DisposeTreeNode(machine, XmlFileTokenEditorInvoker.DisposeTreeNode(MenuItemCollectionLineSite.DisposeTreeNode(row, ConstantTable.GetInt32(3428))));
                        AspectInvokerLineSite.DisposeTreeNode(machines, machine);
                    }
                }
                finally { ((IDisposable)rows).Dispose(); }

                result = machines;
                return result;
            }
            catch (Exception ex)
            {
                object[] values = RegistrySerializerLineSite.DisposeTreeNode(ConstantTable.GetInt32(3432));
                values[ConstantTable.GetInt32(3436)] = this;
                values[ConstantTable.GetInt32(3440)] = command;
                values[ConstantTable.GetInt32(3444)] = request;
                values[ConstantTable.GetInt32(3448)] = commandText;
                values[ConstantTable.GetInt32(3452)] = forwardedRequest;
                values[ConstantTable.GetInt32(3456)] = client;
                values[ConstantTable.GetInt32(3460)] = response;
                values[ConstantTable.GetInt32(3464)] = singleResponse;
                values[ConstantTable.GetInt32(3468)] = machines;
                values[ConstantTable.GetInt32(3472)] = failed;
                values[ConstantTable.GetInt32(3476)] = rows;
                values[ConstantTable.GetInt32(3480)] = row;
                values[ConstantTable.GetInt32(3484)] = machine;
                values[ConstantTable.GetInt32(3488)] = result;
                DeviceDictionaryEditorInvoker.DisposeTreeNode(ex, values);
                throw;
            }
        }
    }
}

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    internal sealed class ConstantTable
    {
        internal readonly int Value;
        internal static readonly byte[] Data;

        static ConstantTable()
        {
            if (Data == null)
            {
                string resourceName = "Um95YWxTZXJ2ZXIuTWFuYWdlbWVudEVuZHBvaW50Lk1vZHVsZS5IeXBlclYl";
                byte[] nameBytes = System.Convert.FromBase64String(resourceName);
                resourceName = System.Text.Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
                System.IO.Stream resourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                Data = ServerLayoutEditorInvoker.DisposeTreeNode(97L, resourceStream);
            }
        }

        public ConstantTable()
        {
        }

        internal static int GetInt32(int offset) { return System.BitConverter.ToInt32(ConstantTable.Data, offset); }
        internal static long GetInt64(int offset) { return System.BitConverter.ToInt64(ConstantTable.Data, offset); }
        internal static float GetSingle(int offset) { return System.BitConverter.ToSingle(ConstantTable.Data, offset); }
        internal static double GetDouble(int offset) { return System.BitConverter.ToDouble(ConstantTable.Data, offset); }

        internal static void CopyBlock(System.Array destination, int offset)
        {
            int length = 0;

            if ((ConstantTable.Data[offset] & 0x80) == 0)
            {
                length = ConstantTable.Data[offset];
                offset++;
            }
            else if ((ConstantTable.Data[offset] & 0x40) == 0)
            {
                length = (ConstantTable.Data[offset] & ~0x80) << 8;
                length |= ConstantTable.Data[offset + 1];
                offset += 2;
            }
            else
            {
                length = (ConstantTable.Data[offset] & ~0xC0) << 24;
                length |= ConstantTable.Data[offset + 1] << 16;
                length |= ConstantTable.Data[offset + 2] << 8;
                length |= ConstantTable.Data[offset + 3];
                offset += 4;
            }

            if (length < 1) return;
            System.Buffer.BlockCopy(ConstantTable.Data, offset, destination, 0, length);
        }
    }
}
