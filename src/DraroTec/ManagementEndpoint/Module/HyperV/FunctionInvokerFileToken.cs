/*
 * Wraps a byte array given at construction, storing the reference without copying it.
 */
using System;
namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    sealed class FunctionInvokerFileToken
    {
        internal Byte[] ContentDefinitions;
        internal FunctionInvokerFileToken(Byte[] ContentDefinitions) { this.ContentDefinitions = ContentDefinitions; }
    }
}
