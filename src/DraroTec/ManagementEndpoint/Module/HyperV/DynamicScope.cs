/*
 * Holds the description of one dynamic method that DynamicILGenerator.GetCallableMethod turns into
 * a DynamicMethod: the IL writer, local types, exception clauses, stack size and a Flags bitfield.
 * Each boolean property is a view over one bit of Flags, so setting one leaves the other bits
 * alone.
 */
using System;
using System.Reflection;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    internal sealed class DynamicScope : DynamicScopeBase
    {
        /// <summary>
        /// GetCallableMethod reads these bits through IsStatic, InitLocals and
        /// UseFatExceptionHeader. Setting a property true ORs its bit in, and setting it false
        /// masks only that bit out.
        /// </summary>
        public DynamicScopeFlags Flags;
        /// <summary>
        /// Locals and ExceptionClauses start null, but GetCallableMethod reads their Length, so
        /// both need arrays, which may be empty.
        /// </summary>
        public TypeReference[] Locals;
        public ExceptionClause[] ExceptionClauses;
        public int MaxStackSize;
        public Int64 Value;
        public object Tag;
        public object Data;
        public string Description;
        /// <summary>
        /// GetCallableMethod sets this to true when the name and signature came from a MethodBase.
        /// </summary>
        public bool HasMethodBase;
        public bool Enabled;
        public string Text;
        internal ILCodeWriter CodeWriter;
        internal MethodBase SourceMethod;

        public bool UseFatExceptionHeader
        {
            get { return (Flags & DynamicScopeFlags.FatExceptionHeader) == DynamicScopeFlags.FatExceptionHeader; }
            set
            {
                if (value) { Flags |= DynamicScopeFlags.FatExceptionHeader; }
                else { Flags &= ~DynamicScopeFlags.FatExceptionHeader; }
            }
        }

        public bool InitLocals
        {
            get { return (Flags & DynamicScopeFlags.InitLocals) == DynamicScopeFlags.InitLocals; }
            set
            {
                if (value) { Flags |= DynamicScopeFlags.InitLocals; }
                else { Flags &= ~DynamicScopeFlags.InitLocals; }
            }
        }

        public bool IsStatic
        {
            get { return (Flags & DynamicScopeFlags.Static) == DynamicScopeFlags.Static; }
            set
            {
                if (value) { Flags |= DynamicScopeFlags.Static; }
                else { Flags &= ~DynamicScopeFlags.Static; }
            }
        }

        public bool HasFlag256
        {
            get { return (Flags & DynamicScopeFlags.Flag256) == DynamicScopeFlags.Flag256; }
            set
            {
                if (value) { Flags |= DynamicScopeFlags.Flag256; }
                else { Flags &= ~DynamicScopeFlags.Flag256; }
            }
        }

        public bool HasFlag512
        {
            get { return (Flags & DynamicScopeFlags.Flag512) == DynamicScopeFlags.Flag512; }
            set
            {
                if (value) { Flags |= DynamicScopeFlags.Flag512; }
                else { Flags &= ~DynamicScopeFlags.Flag512; }
            }
        }

        public bool HasFlag128
        {
            get { return (Flags & DynamicScopeFlags.Flag128) == DynamicScopeFlags.Flag128; }
            set
            {
                if (value) { Flags |= DynamicScopeFlags.Flag128; }
                else { Flags &= ~DynamicScopeFlags.Flag128; }
            }
        }

        /// <summary>
        /// MaxStackSize defaults to 8, and that is the value handed to DynamicILInfo.SetCode unless
        /// a caller changes it.
        /// </summary>
        public DynamicScope(string name) : base(name)
        {
            MaxStackSize = 8;
        }
    }
}
