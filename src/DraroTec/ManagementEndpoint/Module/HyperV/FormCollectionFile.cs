/*
 * Declares twelve sealed classes that each expose one static readonly field typed as the class
 * itself, plus FormEditorTable, which holds a byte array instead. None of these fields has an
 * initializer or static constructor, so every readonly one reads as null and can never be set
 * after type initialization. The classes share no state and need no call order; each field lives
 * once per application domain. Where a field is marked protected internal, the sealed class lets
 * no type derive from it, so in practice only code in the same assembly can reach that field.
 */
namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    using System;

    /// <summary />
    internal sealed class FormCollectionFileToken
    {
        /// <summary />
        protected internal static readonly FormCollectionFileToken reason;
    }

    /// <summary />    
    internal sealed class FormContextFileToken
    {
        /// <summary />
        protected internal static readonly FormContextFileToken reason;
    }

    /// <summary />
    internal sealed class FormEditorTable
    {
        /// <summary>
        /// This field is not readonly, so any code in the assembly can replace the array reference
        /// or change its elements; it is null until the first assignment.
        /// </summary>
        internal static Byte[] reason;
    }

    /// <summary />    
    internal sealed class FormHelperFileToken
    {
        /// <summary />
        protected internal static readonly FormHelperFileToken reason;
    }

    /// <summary />
    internal sealed class FormInfoFileToken
    {
        /// <summary />
        protected internal static readonly FormInfoFileToken reason;
    }

    /// <summary />        
    internal sealed class FormSettingsFileToken
    {
        /// <summary />
        internal static readonly FormSettingsFileToken reason;
    }

    /// <summary />
    internal sealed class FormTypeFileToken
    {
        /// <summary />
        protected internal static readonly FormTypeFileToken reason;
    }

    /// <summary />
    internal sealed class FunctionCollectionFileToken
    {
        /// <summary />
        protected internal static readonly FunctionCollectionFileToken reason;
    }

    /// <summary />
    internal sealed class FunctionEditorFileToken
    {
        /// <summary />
        protected internal static readonly FunctionEditorFileToken reason;
    }

    /// <summary />
    internal sealed class FunctionEventArgsFileToken
    {
        /// <summary />
        protected internal static readonly FunctionEventArgsFileToken reason;
    }

    /// <summary />
    internal sealed class FunctionOptionsFileToken
    {
        /// <summary />
        protected internal static readonly FunctionOptionsFileToken reason;
    }

    /// <summary />
    internal sealed class FunctionSiteFileToken
    {
        /// <summary />
        internal static readonly FunctionSiteFileToken reason;
    }

    /// <summary />
    internal sealed class FunctionStackFileToken
    {
        /// <summary />
        protected internal static readonly FunctionStackFileToken reason;
    }
}
