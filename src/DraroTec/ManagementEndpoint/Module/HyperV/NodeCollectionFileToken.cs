namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    using System.Xml.Resolvers;

    /// <summary />
    internal sealed class NodeCollectionFileToken
    {
        /// <summary />
        internal static readonly NodeCollectionFileToken reason;
    }
}
