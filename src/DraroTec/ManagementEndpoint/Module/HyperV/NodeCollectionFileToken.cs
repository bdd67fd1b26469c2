namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    using System.Windows.Forms;
    using System.Xml.Resolvers;

    /// <summary />
    internal sealed class NodeCollectionFileToken
    {
        /// <summary />
        internal static readonly NodeCollectionFileToken reason;
    }
}
