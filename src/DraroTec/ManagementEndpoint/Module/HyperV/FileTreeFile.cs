namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    using System.Windows.Forms;

    /// <summary />
    internal delegate void FileTreeFileToken(object sender, DriveSiteFileToken e);
}
