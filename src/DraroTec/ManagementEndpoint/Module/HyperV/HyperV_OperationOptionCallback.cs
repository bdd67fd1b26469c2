/*
 * Static console handlers for CIM operation callbacks. Messages and progress are printed, and both
 * the error handler and the prompt handler always answer Yes, so the operation continues without
 * asking anyone.
 */
using Microsoft.Management.Infrastructure;
using Microsoft.Management.Infrastructure.Options;
using System;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    internal class HyperV_OperationOptionCallback
    {
        /// <summary>
        /// The private constructor means only the static members are used.
        /// </summary>
        private HyperV_OperationOptionCallback()
        {
        }

        public static void WriteMessage(uint channel, string message)
        {
            Console.WriteLine(StringTable.Get(28619));
            Console.WriteLine(StringTable.Get(28432), channel, message);
        }

        public static void WriteProgress(string activity, string currentOperation, string statusDescription, uint percentageCompleted, uint secondsRemaining)
        {
            Console.WriteLine(StringTable.Get(28532));
            Console.WriteLine(StringTable.Get(28480), new object[] { currentOperation, statusDescription, percentageCompleted, secondsRemaining });
        }

        /// <summary>
        /// Prints two fixed lines and returns Yes; the instance passed in is not printed.
        /// </summary>
        public static CimResponseType WriteError(CimInstance instance)
        {
            Console.WriteLine(StringTable.Get(27874));
            Console.WriteLine(StringTable.Get(27866));
            return CimResponseType.Yes;
        }

        public static CimResponseType PromptUser(string message, CimPromptType promptType)
        {
            Console.WriteLine(StringTable.Get(27685));
            // Prints the message and returns Yes whatever the prompt type.
            Console.WriteLine(StringTable.Get(27677), message);
            return CimResponseType.Yes;
        }
    }
}
