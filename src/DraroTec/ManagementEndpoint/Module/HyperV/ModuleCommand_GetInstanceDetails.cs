/*
 * Lists the virtual machines of a host through WMI and returns them as a table of seventeen
 * columns. HandleRequest reads the optional arguments and fills a HyperVData object with the
 * caller's credentials. It queries through CommandProvider, first in the V2 namespace and then in
 * the V1 namespace, and accepts a result only if CheckGetInstances does not throw. On success it
 * writes one row per machine and adds parameters for the namespace used, the collected query
 * errors and the blank-credential flag. On failure it sets result code -3 and throws with the
 * HRESULT of the last exception in hex.
 */
using CytaTro.Server.DraroTec;
using CytaTro.Utils;
using DraroTec.ManagementEndpoint.Modules;
using System;
using System.Collections.Generic;
using System.Management;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary>
    /// Registers three optional arguments in its constructor and does all its work in
    /// HandleRequest; it keeps no state between requests.
    /// </summary>
    public class ModuleCommand_GetInstanceDetails : RoyalManagementEndpointModuleCIMCommandBase
    {
        //Module命令
        /// <summary>
        /// 获取HyperV里面的虚拟机
        /// </summary>
        public static readonly string MODULE_COMMAND_GetInstances = "GetInstances";


        //参数键
        private static readonly string MODULE_ARGUMENT_SearchVMName = "SearchVMName";

        /// <summary>
        /// Key read straight from the request dictionary and also written back as a response
        /// parameter, so the caller learns which namespace answered.
        /// </summary>
        public static readonly string MODULE_ARGUMENT_NamespaceVersion = "NamespaceVersion";

        /// <summary>
        /// When present, limits the query to one machine and fills the name cell of rows whose
        /// InstanceName is blank.
        /// </summary>
        public static readonly string MODULE_ARGUMENT_VMID = "VMID";
        /// <summary>
        /// 构造方法
        /// </summary>
        public ModuleCommand_GetInstanceDetails()
        {
            //命令行接口,仅Api接口调用时该项生效
            this.Arguments.Add(new RoyalManagementEndpointModuleCommandArgument(MODULE_ARGUMENT_SearchVMName, false, "", true));
            // The "V1" default given here is not used by the namespace choice, which reads
            // request.Arguments directly.
            this.Arguments.Add(new RoyalManagementEndpointModuleCommandArgument(MODULE_ARGUMENT_NamespaceVersion, "NamespaceVersion", false, "V1", true));
            this.Arguments.Add(new RoyalManagementEndpointModuleCommandArgument(MODULE_ARGUMENT_VMID, "VMID", false, "", true));
        }

        /// <summary>
        /// 命令名
        /// </summary>
        public override string Name
        {
            get
            {
                return MODULE_COMMAND_GetInstances;
            }
        }


        /// <summary>
        /// 处理请求 
        /// </summary>
        /// <param name="request">请求类</param>
        /// <param name="response">响应建造器</param>
        public override void HandleRequest(DraroTecRequest request, ResponseBuilder response)
        {
            // Checked before any logging or querying, so a non-elevated process gets only the
            // permission error.
            if (!CytaTro.Utils.Environment.IsElevated())
            {
                throw DraroTec.ManagementEndpoint.Modules.RoyalManagementEndpointModuleException.PermissionDeniedException();
            }
            this.CommandLogNormal(request, response);
            // succeeded is the only thing that decides between the table response and the error
            // throw; fallbackToV1 carries a failed V2 attempt into the V1 step.
            bool succeeded = false;
            bool fallbackToV1 = false;
            this.CommandLogArguments(request.Arguments);

            /*搜索虚拟机名称*/
            string vmId = "";

            /*基本属性*/
            bool optimizeValidPeriod = true;

            /*获取参数*/

            //搜索虚拟机搜索关键词
            foreach (RoyalManagementEndpointModuleCommandArgument argument in this.Arguments)
            {
                // The loop walks the registered argument definitions and reads each one's value
                // from the request dictionary by that definition.
                if (string.Equals(argument.Name, MODULE_ARGUMENT_SearchVMName))
                {
                    try
                    {
                        // The value of this argument feeds OptimizeValidPeriod; any text that
                        // bool.Parse rejects makes it false.
                        optimizeValidPeriod = bool.Parse(argument.GetValue(request.Arguments));
                    }
                    catch (Exception)
                    {
                        optimizeValidPeriod = false;
                    }
                    continue;
                }
                if (string.Equals(argument.Name, MODULE_ARGUMENT_VMID))
                {
                    try
                    {
                        // A failed read is swallowed and leaves vmId as an empty string.
                        vmId = argument.GetValue(request.Arguments);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            //HyperV命名空间
            HyperVData.NamespaceVersions nsv = HyperVData.NamespaceVersions.Unknown;
            // Only an exact, case-sensitive match on one of two values sets the version; a missing
            // key or any other text leaves Unknown, which is then handled like V2.
            if (request.Arguments.ContainsKey(MODULE_ARGUMENT_NamespaceVersion) && string.Equals(request.Arguments[MODULE_ARGUMENT_NamespaceVersion], global::irfkn.txexq(20468)))
            {
                nsv = HyperVData.NamespaceVersions.V1;
            }
            else if (request.Arguments.ContainsKey(MODULE_ARGUMENT_NamespaceVersion) && string.Equals(request.Arguments[MODULE_ARGUMENT_NamespaceVersion], global::irfkn.txexq(20470)))
            {
                nsv = HyperVData.NamespaceVersions.V2;
            }

            //获取结果
            response.AddColumn(global::irfkn.txexq(20464), global::irfkn.txexq(20464), typeof(string), true, false, false);
            response.AddColumn(global::irfkn.txexq(20421), global::irfkn.txexq(20421), typeof(string), true, false, false);
            response.AddColumn(global::irfkn.txexq(20445), global::irfkn.txexq(20445), typeof(string), true, false, false);
            response.AddColumn(global::irfkn.txexq(20392), global::irfkn.txexq(20392), typeof(string), true, false, false);
            response.AddColumn(global::irfkn.txexq(20413), global::irfkn.txexq(20413), typeof(string), true, false, false);
            response.AddColumn(global::irfkn.txexq(20411), global::irfkn.txexq(20411), typeof(long), true, false, false);
            response.AddColumn(global::irfkn.txexq(20361), global::irfkn.txexq(20361), typeof(string), true, false, false);
            response.AddColumn(global::irfkn.txexq(20372), global::irfkn.txexq(20372), typeof(string), true, false, false);
            response.AddColumn(global::irfkn.txexq(20319), global::irfkn.txexq(20319), typeof(string), true, false, false);
            response.AddColumn(global::irfkn.txexq(20287), global::irfkn.txexq(20287), typeof(long), true, false, false);
            response.AddColumn(global::irfkn.txexq(28908), global::irfkn.txexq(28908), typeof(bool), true, false, false);
            response.AddColumn(global::irfkn.txexq(28888), global::irfkn.txexq(28888), typeof(long), true, false, false);

            response.AddColumn(global::irfkn.txexq(28807), global::irfkn.txexq(28807), typeof(long), true, false, false);
            response.AddColumn(global::irfkn.txexq(28739), global::irfkn.txexq(28739), typeof(long), true, false, false);
            response.AddColumn(global::irfkn.txexq(28702), global::irfkn.txexq(28702), typeof(long), true, false, false);
            response.AddColumn(global::irfkn.txexq(29145), global::irfkn.txexq(29145), typeof(string), true, false, false);
            response.AddColumn(global::irfkn.txexq(29056), global::irfkn.txexq(29056), typeof(string), true, false, false);

            HyperVData hyperVData = new HyperVData();

            hyperVData.ComputerName = request.ComputerName;
            // The request user name is split into a domain part and a user part before it reaches
            // the WMI connection data.
            hyperVData.Domain = CredentialHelper.GetDomain(request.Username);
            hyperVData.Username = CredentialHelper.GetUserName(request.Username);
            hyperVData.Password = request.Password;
            hyperVData.OptimizeValidPeriod = optimizeValidPeriod;
            hyperVData.NamespaceVersion = nsv;


            //获取结果


            List<VM_SummaryInformation> results = new List<VM_SummaryInformation>();

            // Collects errors from both attempts: the provider appends through ref and the catch
            // blocks append exception text, so V2 errors are still reported when V1 answers.
            string queryErrorMessage = "";

            //HyperV命名空间，先尝试v2，失败再尝试v1。
            //理由：Windows11开始V1不再提供正常的数据结构，返回值将会是null。
            if (hyperVData.NamespaceVersion != HyperVData.NamespaceVersions.V1)
            {
                try
                {
                    hyperVData.NamespaceVersion = HyperVData.NamespaceVersions.V2;

                    try
                    {
                        // Exceptions from the query itself are turned into message text and not
                        // rethrown, so results stays the empty list and CheckGetInstances decides
                        // whether to fall back.
                        results = (List<VM_SummaryInformation>)this.CommandProvider.GetInstances(hyperVData, request, vmId, ref queryErrorMessage);
                    }
                    catch (Exception queryException)
                    {
                        queryErrorMessage += global::irfkn.txexq(29019) + queryException.ToString() + global::irfkn.txexq(29419);
                    }

                    // The gate for this namespace: a throw here skips succeeded and lands in one
                    // of the catches below.
                    this.CommandProvider.CheckGetInstances(hyperVData, request, results);



                    succeeded = true;
                }
                catch (ManagementException managementException)
                {
                    // Every ManagementException asks for fallback, but only InvalidNamespace adds
                    // a response message.
                    fallbackToV1 = true;
                    if (managementException.ErrorCode == ManagementStatus.InvalidNamespace)
                    {
                        hyperVData.NamespaceVersion = HyperVData.NamespaceVersions.V1;
                        response.AddMessage(global::irfkn.txexq(29427) + managementException.ToString() + global::irfkn.txexq(29295));
                    }
                }
                catch (Exception exception)
                {
                    fallbackToV1 = true;
                    hyperVData.NamespaceVersion = HyperVData.NamespaceVersions.V1;
                    response.AddMessage(global::irfkn.txexq(29282) + exception.ToString() + global::irfkn.txexq(29295));
                }
            }


            //回退 V1 命名空间
            if (fallbackToV1)
                hyperVData.NamespaceVersion = HyperVData.NamespaceVersions.V1;

            // Runs when V1 was requested or when V2 failed; after a V2 success the version is
            // still V2 and this block is skipped.
            if (hyperVData.NamespaceVersion == HyperVData.NamespaceVersions.V1)
            {
                try
                {

                    try
                    {
                        results = (List<VM_SummaryInformation>)this.CommandProvider.GetInstances(hyperVData, request, vmId, ref queryErrorMessage);
                    }
                    catch (Exception queryException)
                    {
                        queryErrorMessage += global::irfkn.txexq(29665) + queryException.ToString() + global::irfkn.txexq(29626);
                    }
                    this.CommandProvider.CheckGetInstances(hyperVData, request, results);
                    succeeded = true;
                }
                catch (Exception v1Exception)
                {
                    //旧系统命名空间获取错误,尝试查询免激活

                    if (object.Equals(this.CommandProvider, global::irfkn.txexq(29572)))
                    {
                        String queryErrorMessage2 = "";

                        // Last try with a different retrieval on hyperVData; its own error text
                        // stays in queryErrorMessage2 and is not added to the response.
                        results = (List<VM_SummaryInformation>)hyperVData.GetIDeactivated(request, vmId, ref queryErrorMessage2);
                        try
                        {
                            this.CommandProvider.CheckGetInstances(hyperVData, request, results);
                            succeeded = true;
                        }
                        catch (Exception)
                        {
                            // Unknown together with succeeded still false leads to the error
                            // branch, and the V1 exception is reported as a message.
                            hyperVData.NamespaceVersion = HyperVData.NamespaceVersions.Unknown;
                            response.AddMessage(global::irfkn.txexq(29543) + v1Exception.ToString() + global::irfkn.txexq(29295));
                        }
                    }
                    else
                    {
                        hyperVData.NamespaceVersion = HyperVData.NamespaceVersions.Unknown;
                        response.AddMessage(global::irfkn.txexq(29543) + v1Exception.ToString() + global::irfkn.txexq(29295));
                    }
                }
            }

            if (succeeded)
            {
                //响应主体
                foreach (VM_SummaryInformation summary in results)
                {
                    String Notes25;
                    if (summary.ENVNote != null)
                    {
                        // A null note gives an empty cell rather than a formatted one.
                        Notes25 = string.Format(global::irfkn.txexq(29937), summary.ENVNote);
                    }
                    else
                    {
                        Notes25 = "";
                    }


                    // Values follow the column order added above; the last cell repeats the
                    // requested computer name on every row.
                    response.AddRow(new object[]
                    {
                    string.IsNullOrWhiteSpace(summary.InstanceName) ? vmId : summary.InstanceName,
                    summary.BootTimeDuration,
                    summary.Headline,
                    summary.MemoryNumberAndLimit,
                    summary.LargestMemory,
                    summary.Uptime,
                    Notes25,
                    summary.ENVVirtualMachineHeartbeat,
                    summary.ENVExchange,
                    summary.MemoryAssigned,
                    summary.MemoryCommitted,
                    summary.MemoryAvailable,
                    summary.MemoryUtilized,
                    summary.MemoryMaximum,
                    summary.MemoryMinimum,
                    summary.MemorySwappedWithDisk,
                    request.ComputerName
                    });
                }

                // Reports the namespace that actually answered, for example V2 when the request
                // left the version unset and the V2 attempt passed.
                response.AddParameter(MODULE_ARGUMENT_NamespaceVersion, GetNamespaceVersionName(hyperVData.NamespaceVersion));
                response.AddParameter(global::irfkn.txexq(29889), queryErrorMessage);
                response.SetRowCount(results.Count);

                // True only when both values equal the empty string; a null username or password
                // makes it false.
                bool b1 = string.Equals(request.Username, string.Empty) && string.Equals(request.Password, string.Empty);
                response.AddParameter(global::irfkn.txexq(29827), b1.ToString());
                // A result code of 0 marks success; the error branch uses -3.
                response.SetResultCode(0);

                return;
            }
            else
            {
                //错误主体
                response.SetResultCode(-3);
                // Read after the failed attempts, so it reflects whatever exception the response
                // builder last recorded.
                string hResultText = GetHResultText(response);
                throw DraroTec.ManagementEndpoint.Modules.RoyalManagementEndpointModuleException.CommonException(global::irfkn.txexq(29768) + hResultText);
            }
        }

        /// <summary>
        /// Formats the HRESULT of the builder's last exception as eight lowercase hex digits;
        /// -2147217394, for example, gives 0x8004100e. Any exception while reading it, such as no
        /// recorded exception, yields an empty string.
        /// </summary>
        private string GetHResultText(ResponseBuilder response)
        {
            string keyOutput = "";

            try
            {
                keyOutput = string.Format("0x{0:x8}", response.LastException.HResult);
            }
            catch (Exception)
            {
            }

            return keyOutput;
        }

        /// <summary>
        /// Maps each of the three versions to its output name; any other enum value reaches the
        /// throw at the end.
        /// </summary>
        private string GetNamespaceVersionName(HyperVData.NamespaceVersions namespaceVersion)
        {
            switch (namespaceVersion)
            {
                case HyperVData.NamespaceVersions.Unknown:
                    return global::irfkn.txexq(30053);
                case HyperVData.NamespaceVersions.V1:
                    return global::irfkn.txexq(30055);
                case HyperVData.NamespaceVersions.V2:
                    return global::irfkn.txexq(30049);

            }
            throw DraroTec.ManagementEndpoint.Modules.RoyalManagementEndpointModuleException.CommonException(global::irfkn.txexq(30051));
        }
    }
}
