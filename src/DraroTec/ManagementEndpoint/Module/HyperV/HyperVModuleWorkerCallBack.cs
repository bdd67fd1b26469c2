/*
 * Static callbacks with the signatures CIM operations use to report messages, progress, errors and
 * prompts, each writing to the console; error and prompt callbacks always answer Yes.
 */
using Microsoft.Management.Infrastructure;
using Microsoft.Management.Infrastructure.Options;
using System;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{

    internal class HyperVModuleWorkerCallBack
    {
        /// <summary>
        /// The private constructor blocks instances, so only the static members are used.
        /// </summary>
        private HyperVModuleWorkerCallBack()
        {
        }

        public static void WriteMessage(uint channel, string message)
        {
            Console.WriteLine("");
            Console.WriteLine("", channel, message);
        }

        public static void WriteProgress(string activity, string currentOperation, string statusDescription, uint percentageCompleted, uint secondsRemaining)
        {
            Console.WriteLine("");
            Console.WriteLine("", currentOperation, statusDescription, percentageCompleted, secondsRemaining);
        }

        public static CimResponseType WriteError(CimInstance instance)
        {
            Console.WriteLine("");
            Console.WriteLine("");
            // Returning Yes for every error leaves no case where an error is declined.
            return CimResponseType.Yes;
        }
        public static CimResponseType PromptUser(string message, CimPromptType promptType)
        {
            Console.WriteLine("");
            Console.WriteLine("", message);
            // Every prompt is answered Yes, whatever the message or prompt type.
            return CimResponseType.Yes;
        }
    }
}
