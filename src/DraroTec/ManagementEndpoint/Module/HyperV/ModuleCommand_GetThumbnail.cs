/*
 * Answers the hyperv-getthumbnail request by fetching a preview image of one named Hyper-V virtual
 * machine at the requested width and height. HandleRequest reads the arguments, declares three
 * columns, and calls HyperVModuleWorker.GetThumbnail first against V2 unless V1 was asked for,
 * retrying on V1 when that call throws. Unlike the instance listing, a failure on both namespaces
 * does not throw. The errors are recorded on responsebuilder and one row is still added with an
 * empty thumbnail.
 */
using System;
using System.Management;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    public class ModuleCommand_GetThumbnail : RalteBexModuleCIMCommandBase
    {
        public override string Name { get { return "hyperv-getthumbnail"; } }

        private static readonly string MODULE_HYPERV_GETINSTANCETHUMBNAIL_ARGUMENT_NAME = "instancename";
        private static readonly string MODULE_HYPERV_GETINSTANCETHUMBNAIL_ARGUMENT_WIDTH = "width";
        private static readonly string MODULE_HYPERV_GETINSTANCETHUMBNAIL_ARGUMENT_HEIGHT = "height";
        private static readonly string MODULE_ARGUMENT_TOKEN = "token";
        private static readonly string MODULE_HYPERV_GETINSTANCETHUMBNAIL_ARGUMENT_NamespaceVersion = "namespaceversion";

        /// <summary>
        /// Width and height defaults are "240" and "320", the same values the locals in
        /// HandleRequest start from. instancename and namespaceversion are registered with true as
        /// the third value, the others with false.
        /// </summary>
        public ModuleCommand_GetThumbnail()
        {
            Arguments.Add(new RalteBexModuleCommandArgument(MODULE_ARGUMENT_TOKEN, false, "", true));
            Arguments.Add(new RalteBexModuleCommandArgument(MODULE_HYPERV_GETINSTANCETHUMBNAIL_ARGUMENT_NAME, "PSString", true, "", true));
            Arguments.Add(new RalteBexModuleCommandArgument(MODULE_HYPERV_GETINSTANCETHUMBNAIL_ARGUMENT_WIDTH, "PSInt", false, "240", true));
            Arguments.Add(new RalteBexModuleCommandArgument(MODULE_HYPERV_GETINSTANCETHUMBNAIL_ARGUMENT_HEIGHT, "PSInt", false, "320", true));
            Arguments.Add(new RalteBexModuleCommandArgument(MODULE_HYPERV_GETINSTANCETHUMBNAIL_ARGUMENT_NamespaceVersion, "PSString", true, "", true));
        }
        public override void HandleRequest(CytaTro.Server.DraroTec.DraroTecRequest request, CytaTro.Server.DraroTec.ResponseBuilder responsebuilder)
        {
            RequirePrivilege(CytaTro.Server.DraroTec.PrivilegeCheck.RequiredPrivilege.DiskToolsPrivileges);
            RequestHandled(request, responsebuilder);

            bool performerror = false;
            string thumbnail = "";
            SetAllowPerformanceQueries(RequestArgumentValue(request));

            string requestedname = "";
            int width = 240;
            int height = 320;
            bool newtokenonresponse = true;
            // Each value is converted inside its own try; when conversion throws, continue keeps
            // the local's starting value, so a width of "abc" leaves 240 and a height of "abc"
            // leaves 320.
            foreach (RalteBexModuleCommandArgument argument in Arguments)
            {
                if (argument.Name.Equals(MODULE_ARGUMENT_TOKEN))
                {
                    try
                    {
                        newtokenonresponse = Convert.ToBoolean(argument.ArgumentValue(RequestArgumentValue(request)));
                    }
                    catch (Exception) { newtokenonresponse = false; }
                }
                else if (argument.Name.Equals(MODULE_HYPERV_GETINSTANCETHUMBNAIL_ARGUMENT_NAME))
                {
                    try
                    {
                        requestedname = argument.ArgumentValue(RequestArgumentValue(request));
                    }
                    catch (Exception) { continue; }
                }
                else if (argument.Name.Equals(MODULE_HYPERV_GETINSTANCETHUMBNAIL_ARGUMENT_WIDTH))
                {
                    try
                    {
                        width = Convert.ToInt32(argument.ArgumentValue(RequestArgumentValue(request)));
                    }
                    catch (Exception) { continue; }
                }
                else if (argument.Name.Equals(MODULE_HYPERV_GETINSTANCETHUMBNAIL_ARGUMENT_HEIGHT))
                {
                    try
                    {
                        height = Convert.ToInt32(argument.ArgumentValue(RequestArgumentValue(request)));
                    }
                    catch (Exception) { continue; }
                }
            }
            // Same exact-string mapping as the instance listing: "2016AndOlder" is V1,
            // "2019AndNewer" is V2, and anything else is Unknown, which goes to V2 first.
            HyperVData.NamespaceVersions desiredNamespaceVersion = HyperVData.NamespaceVersions.Unknown;
            if (RequestArgumentValue(request).ContainsKey(MODULE_HYPERV_GETINSTANCETHUMBNAIL_ARGUMENT_NamespaceVersion) && RequestArgumentValue(request)[MODULE_HYPERV_GETINSTANCETHUMBNAIL_ARGUMENT_NamespaceVersion].Equals("2016AndOlder"))
            { desiredNamespaceVersion = HyperVData.NamespaceVersions.V1; }
            else if (RequestArgumentValue(request).ContainsKey(MODULE_HYPERV_GETINSTANCETHUMBNAIL_ARGUMENT_NamespaceVersion) && RequestArgumentValue(request)[MODULE_HYPERV_GETINSTANCETHUMBNAIL_ARGUMENT_NamespaceVersion].Equals("2019AndNewer"))
            { desiredNamespaceVersion = HyperVData.NamespaceVersions.V2; }


            responsebuilder.AddFieldDefinition(FIELD_Name, FIELD_Name, typeof(string), true);
            responsebuilder.AddFieldDefinition(FIELD_ThumbnailImage, FIELD_ThumbnailImage, typeof(string), true);
            responsebuilder.AddFieldDefinition(FIELD_Error, FIELD_Error, typeof(string), true);

            // data carries the token, paging and namespace choice into GetThumbnail; only
            // NamespaceVersion changes between the two attempts.
            HyperVData data = new HyperVData();
            data.Token = Token(request);
            data.Pages = RequestPages(request);
            data.Page = RequestPage(request);
            data.IncludePerfInfo = newtokenonresponse;
            data.NamespaceVersion = desiredNamespaceVersion;
            if (data.NamespaceVersion != HyperVData.NamespaceVersions.V1)
            {
                try
                {
                    // Unknown is turned into V2 here so the worker queries that namespace
                    // explicitly.
                    data.NamespaceVersion = HyperVData.NamespaceVersions.V2;
                    thumbnail = HyperVModuleWorker.GetThumbnail(data, request, requestedname, CommandProvider, width, height);
                }
                catch (ManagementException mex)
                {
                    // performerror is set for any ManagementException, so the V1 retry below runs
                    // even when the code is not InvalidNamespace; only that code adds the fallback
                    // message.
                    performerror = true;
                    if (mex.ErrorCode == ManagementStatus.InvalidNamespace)
                    {
                        data.NamespaceVersion = HyperVData.NamespaceVersions.V1;
                        responsebuilder.AddError("Command - HandleRequest - ManagementStatus.NotSupported for IMS2, fallback to IMS1." + mex.ToString());
                    }
                }
                catch (Exception ex)
                {
                    performerror = true;
                    data.NamespaceVersion = HyperVData.NamespaceVersions.V1;
                    responsebuilder.AddError("Command - HandleRequest - ManagementStatus.General issue for IMS2, fallback to IMS1." + ex.ToString());
                }
            }
            if (performerror)
            {
                data.NamespaceVersion = HyperVData.NamespaceVersions.V1;
            }
            // A thumbnail obtained on V2 is kept, since this block runs only when V1 was requested
            // or the V2 call threw.
            if (data.NamespaceVersion == HyperVData.NamespaceVersions.V1)
            {
                try
                {
                    thumbnail = HyperVModuleWorker.GetThumbnail(data, request, requestedname, CommandProvider, width, height);
                }
                catch (Exception ex)
                {
                    // thumbnail keeps its empty starting value when this call throws, and the
                    // error text is left on responsebuilder for the caller.
                    data.NamespaceVersion = HyperVData.NamespaceVersions.Unknown;
                    responsebuilder.AddError("Command - HandleRequest - in retrieval of HyperV data" + ex.ToString());
                }
            }

            // The row is added in every case, pairing the requested name with whatever thumbnail
            // string was obtained.
            responsebuilder.AddEntry(new object[] {
                requestedname,
                thumbnail,
                Token(request),
            });
        }
    }
}
