/*
 * Declares shared invocation types: execution states, argument kinds, call flags, binding modes,
 * two plain data structs and an invoker interface, with no logic.
 */
using System;
using System.Management;

namespace HyperVModule.Runtime
{
    internal enum ExecutionState
    {
        Idle, Running, Suspended, Completed, Faulted, Cancelled
    }
    enum ArgumentKind
    {
        Value, Reference, Array, Null
    }
    struct TypedArgument { public HyperVModule.Runtime.ArgumentKind Kind; public object Value; }
    internal enum CallFlags
    {
        /// <summary>
        /// Implicit numbering makes Static 1 and Virtual 2, so every member is a distinct bit.
        /// </summary>
        None, Static, Virtual, Constructor = 4
    }
    enum BindingMode
    {
        /// <summary>
        /// Starting at 1 leaves a default value of 0 that matches no member.
        /// </summary>
        Instance = 1, Static = 2
    }
    struct TokenRange { public int Start, Length; }
    interface IMethodInvoker
    {
        long Token { get; }
        bool IsStatic { get; }
        bool HasReturnValue { get; }
        object Invoke(object target, object[] arguments);
    }
    
}
