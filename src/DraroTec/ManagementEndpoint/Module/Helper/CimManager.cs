/*
 * Opens CIM sessions to a request's target device and uses them to run WQL queries and to invoke
 * static or instance methods, adding the method's integer return value to a ResponseBuilder. Each
 * invoke helper builds its own session through CreateCimSession and disposes it before returning,
 * so no session is shared between calls; QueryInstanceSync instead works on a session that the
 * caller supplies and keeps. Failures in the invoke helpers are rethrown as plain exceptions whose
 * message embeds the original exception as text. UseCIMByDefault reads an appSettings flag, and a
 * nested helper packs a new GUID into an instance usable as a method input.
 */
using Microsoft.Management.Infrastructure;
using Microsoft.Management.Infrastructure.Options;
using CytaTro.Server.DraroTec;
using DraroTec.Modules.Helper.CIM;
using System;
using System.Collections.Generic;
using System.Configuration;

namespace DraroTec.ManagementEndpoint.Module.Helper
{
    public class CimManager
    {
        /// <summary>
        /// Plain namespace with no computer part and no {0} placeholder; GetNamespacePath can put a
        /// computer name in front of it.
        /// </summary>
        public static readonly string MANAGEMENT_NAMESPACE = "ROOT\\virtualization\\v2";

        /// <summary>
        /// Name of the appSettings key that UseCIMByDefault reads, not the setting's value.
        /// </summary>
        public static readonly string USE_CIM_BY_DEFAULT = "UseCIMInsteadOfManagement";

        /// <summary>
        /// Every query sent by QueryInstanceSync uses this dialect.
        /// </summary>
        private static string queryDialect = "WQL";

        /// <summary>
        /// Explicit credentials are used only when both UserName and Password differ from the empty
        /// string; otherwise the session is created against TargetDevice with no credentials
        /// supplied.
        /// </summary>
        public static CimSession CreateCimSession(DraroTecRequest request)
        {
            string ipAddress = request.TargetDevice;
            if (request.UserName != string.Empty && request.Password != string.Empty)
            {
                string userName = request.UserName;
                // A user name that IPUtil finds no domain part in gets the literal prefix Domain\
                // (for example "bob" becomes "Domain\bob"), so the domain and the plain user name
                // are then split out the same way as for a qualified name.
                if (string.IsNullOrEmpty(global::IPUtil.GetDomainNameFromUserName(userName)))
                {
                    userName = @"Domain\" + userName;
                }
                string domainName = global::IPUtil.GetDomainNameFromUserName(userName);
                string password = request.Password;
                // CimCredential takes the password as a SecureString, so the plain text is copied
                // into one character by character.
                System.Security.SecureString securePassword = new System.Security.SecureString();
                foreach (char p in password)
                {
                    securePassword.AppendChar(p);
                }
                string pureUserName = global::IPUtil.GetPureUserNameFromUserName(userName);
                // Negotiate authentication, attached to WS-Man session options for the
                // destination.
                var cimCredentials = new CimCredential(Microsoft.Management.Infrastructure.Options.PasswordAuthenticationMechanism.Negotiate, domainName, pureUserName, securePassword);

                WSManSessionOptions sessionOptions = new WSManSessionOptions();
                sessionOptions.AddDestinationCredentials(cimCredentials);

                return CimSession.Create(ipAddress, sessionOptions);
            }
            else
            {
                return CimSession.Create(ipAddress);
            }
        }

        /// <summary>
        /// Puts the computer name in front of a namespace path, as in \\computer\root\virtualization\v2.
        /// </summary>
        public static string GetNamespacePath(string nameSpace, string computerName)
        {
            return string.Format(@"\\{0}\{1}", computerName, nameSpace);
        }

        /// <summary>
        /// The session belongs to the caller and is not disposed here.
        /// </summary>
        public static IEnumerable<CimInstance> QueryInstanceSync(CimSession cimSession, string nameSpace, string wqlString)
        {
            return cimSession.QueryInstances(nameSpace, queryDialect, wqlString);
        }

        public static void InvokeStaticMethod(string cimClassName, string nameSpace, string cimMethodName, DraroTecRequest request, ResponseBuilder response, CimMethodParametersCollection cimMethodParams = null)
        {
            try
            {
                //do the main job
                using CimSession cimSession = CreateCimSession(request);
                // Class-level call with no instance lookup; nameSpace is used as given and
                // cimMethodParams may be null.
                CimMethodResult cimMethodResult = cimSession.InvokeMethod(nameSpace, cimClassName, cimMethodName, cimMethodParams);
                // The return value is parsed from its text, so a missing or non-integer value
                // throws and ends in the catch below.
                int returnValue = int.Parse(cimMethodResult.ReturnValue.Value.ToString());
                response.AddData(returnValue);
            }
            catch (Exception ex)
            {
                // The original exception appears only as text in the message and is not attached
                // as the inner exception.
                throw new Exception(string.Format("Failed to invoke static method {0} of cim class {1} [{2}].", cimMethodName, cimClassName, ex.ToString()));
            }
        }

        /// <summary>
        /// cimMethodParams become key properties used to find the target instance, while
        /// cimInputParams are the arguments passed to the method itself.
        /// </summary>
        public static void InvokeMethod(string cimInstanceString, string nameSpace, string cimMethodName, DraroTecRequest request, ResponseBuilder response, CimMethodParametersCollection cimMethodParams = null, CimMethodParametersCollection cimInputParams = null)
        {
            try
            {
                using CimSession cimSession = CreateCimSession(request);
                CimInstance cimInstance = CimConversion.ConvertStringToCimInstance(cimInstanceString);
                if (cimMethodParams != null)
                {
                    foreach (CimMethodParameter cimMethodParam in cimMethodParams)
                    {
                        // Flagged as Key so that GetInstance can identify the instance from these
                        // values.
                        cimInstance.CimInstanceProperties.Add(CimProperty.Create(cimMethodParam.Name, cimMethodParam.Value, CimFlags.Key));
                    }
                }
                // nameSpace is a format string whose {0} receives TargetDevice; a string without a
                // placeholder passes through unchanged.
                var myInstance = cimSession.GetInstance(string.Format(nameSpace, request.TargetDevice), cimInstance);
                CimMethodResult cimMethodResult = cimSession.InvokeMethod(myInstance, cimMethodName, cimInputParams);
                int returnValue = int.Parse(cimMethodResult.ReturnValue.Value.ToString());
                response.AddData(returnValue);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to invoke method {0} of cim object {1} [{2}].", cimMethodName, cimInstanceString, ex.ToString()));
            }
        }

        /// <summary>
        /// Same instance lookup as InvokeMethod, but the method runs as an asynchronous job and
        /// success is signalled only by the absence of an exception; nothing is added to a
        /// response.
        /// </summary>
        public static void InvokeMethodAsync(string cimInstanceString, string nameSpace, string cimMethodName, DraroTecRequest request,  CimMethodParametersCollection cimMethodParams = null, CimMethodParametersCollection cimInputParams = null)
        {
            try
            {
                //do the main job
                using CimSession cimSession = CreateCimSession(request);
                CimInstance cimInstance = CimConversion.ConvertStringToCimInstance(cimInstanceString);
                if (cimMethodParams != null)
                {
                    foreach (CimMethodParameter cimMethodParam in cimMethodParams)
                    {
                        cimInstance.CimInstanceProperties.Add(CimProperty.Create(cimMethodParam.Name, cimMethodParam.Value, CimFlags.Key));
                    }
                }
                var myInstance = cimSession.GetInstance(string.Format(nameSpace, request.TargetDevice), cimInstance);
                CimOperationOptions cimOperationOptions = new CimOperationOptions();
                // Streaming lets intermediate results reach the observer before the final return
                // value arrives.
                cimOperationOptions.EnableMethodResultStreaming = true;

                // Here nameSpace is passed as given, without the TargetDevice formatting used for
                // GetInstance above.
                IObservable<CimMethodResultBase> observableResult = cimSession.InvokeMethodAsync(nameSpace, myInstance, cimMethodName, cimInputParams, cimOperationOptions);
                var instances = new List<CimInstance>();
                var state = global::DraroTec.Modules.Helper.CIM.RequestStateEnum.Failed;

                var cimInstanceEventListener = new CIM_JobHandler();
                // The subscription stays open while WaitForResult blocks and is disposed right
                // after, detaching the handler.
                using (observableResult.Subscribe(cimInstanceEventListener))
                {
                    cimInstanceEventListener.WaitForResult(out instances, out state);
                }
                // Only a Failed state counts as an error; the collected instances are not used.
                if (state == global::DraroTec.Modules.Helper.CIM.RequestStateEnum.Failed)
                {
                    throw new Exception(string.Format("The job of method {0} failed.", cimMethodName));
                }
            }
            catch (CimException cex)
            {
                // CimException is caught first so its native error code, status code, message id
                // and error data appear in the message.
                throw new Exception(
                    string.Format("Failed to invoke async method {0} of cim object {1} [CimException{2}:[Message={3},NativeErrorCode={4},StatusCode={5},MessageId={6},ErrorData={7}]. Please refer to https://docs.microsoft.com/en-us/windows/win32/wmisdk/wmi-error-constants for detailed information.", new object[] { cimMethodName, cimInstanceString, cex, cex.Message, cex.NativeErrorCode, cex.StatusCode, cex.MessageId, cex.ErrorData }));
            }
            catch (Exception ex)
            {
                // This also catches the job-failed exception thrown above, so that message ends up
                // wrapped a second time.
                throw new Exception(
                    string.Format("Failed to invoke async method {0} of cim object {1} [{2}].", cimMethodName, cimInstanceString, ex.ToString()));
            }
        }

        /// <summary>
        /// Use CIM instead of ManagementObeject whenever feasible.
        /// </summary>
        /// <returns></returns>
        public static bool UseCIMByDefault()
        {
            // A missing setting becomes "", which bool.Parse rejects, and any other unparsable
            // value likewise leaves false; only a case-insensitive "true" enables it.
            bool useCIMByDefault = false;
            try
            {
                useCIMByDefault = bool.Parse(ConfigurationManager.AppSettings[USE_CIM_BY_DEFAULT] ?? "");
            }
            catch (Exception)
            {
                //do nothing
            }

            return useCIMByDefault;
        }

        /// <summary>
        /// Each call returns a new options object whose message, progress, error and prompt
        /// callbacks are routed to HyperVModuleWorkerCallBack.
        /// </summary>
        internal static CimOperationOptions GetNewCimOperationOptions()
        {
            CimOperationOptions cimOperationOptions = new CimOperationOptions();

            //hooks into event handlers.
            cimOperationOptions.WriteMessage = new WriteMessageCallback(HyperV.HyperVModuleWorkerCallBack.WriteMessage);
            cimOperationOptions.WriteProgress = new WriteProgressCallback(HyperV.HyperVModuleWorkerCallBack.WriteProgress);
            cimOperationOptions.WriteError = new WriteErrorCallback(HyperV.HyperVModuleWorkerCallBack.WriteError);
            cimOperationOptions.PromptUser = new PromptUserCallback(HyperV.HyperVModuleWorkerCallBack.PromptUser);

            return cimOperationOptions;
        }

        /// <summary>
        /// Helper class to add guid instance as input parameter
        /// </summary>
        public class RequestGuidCreator
        {
            /// <summary>
            /// Splits the 16 bytes of a new GUID into two 64-bit values, each read little-endian:
            /// bytes 0-7 form the Data value and bytes 8-15 the Name value.
            /// </summary>
            public static CimInstance CreateRequestGuid()
            {
                Guid requestGuid = Guid.NewGuid();
                byte[] guidB = requestGuid.ToByteArray();

                ulong lowUlong = 0;
                ulong highUlong = 0;

                // i runs from 7 down to 0 and the shift is skipped on the first pass, so byte 7
                // ends highest and byte 0 lowest; bytes 01 02 03 04 05 06 07 08 give lowUlong
                // 0x0807060504030201.
                for (int i = (guidB.Length / 2) - 1; i >= 0; i--)
                {
                    if (i < 7)
                    {
                        lowUlong <<= 8;
                        highUlong <<= 8;
                    }

                    lowUlong |= guidB[i];
                    highUlong |= guidB[i + 8];
                }

                CimInstance cimInstance = new CimInstance("Msvm_KvpExchangeDataItem", "root/virtualization/v2");
                // Name holds the high half and Data the low half, both typed UInt64.
                cimInstance.CimInstanceProperties.Add(CimProperty.Create("Name", highUlong, CimType.UInt64, CimFlags.None));
                cimInstance.CimInstanceProperties.Add(CimProperty.Create("Data", lowUlong, CimType.UInt64, CimFlags.None));
                return cimInstance;
            }
        }
    }
}
