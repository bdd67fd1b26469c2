/*
 * Exposes five static strings, each set during type initialization from khktf.vavof with its own
 * numeric argument.
 */
using DraroTec.ManagementEndpoint.Core;
using CytaTro;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    internal class ModuleStrings
    {
        /// <summary>
        /// Each value is computed once, not on each read.
        /// </summary>
        public static string Entry1 = khktf.vavof(37671);
        public static string Entry2 = khktf.vavof(37741);
        public static string Entry3 = khktf.vavof(37818);
        public static string Entry4 = khktf.vavof(37835);
        public static string Entry5 = khktf.vavof(37403);
    };
}
