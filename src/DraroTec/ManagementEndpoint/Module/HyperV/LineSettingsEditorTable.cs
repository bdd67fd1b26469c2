using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    /// <summary />
    internal sealed class LineSettingsEditorTable
    {
        internal static IList reason;
    }
}
