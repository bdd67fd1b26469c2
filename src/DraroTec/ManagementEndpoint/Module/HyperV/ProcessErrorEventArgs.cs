namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    using System;
    using System.Diagnostics;

    internal sealed class ProcessErrorEventArgs : EventArgs
    {
        internal Process process;
        internal Exception error;
        internal bool handled;

        internal ProcessErrorEventArgs(Process process, Exception error)
        {
            handled = ConstantTable.GetInt32(6152) != 0;
            this.process = process;
            this.error = error;
        }

        public System.Diagnostics.Process Process
        {
            get { return process; }
        }

        public Exception Exception
        {
            get { return error; }
        }

        public bool Handled
        {
            get { return handled; }
            set { handled = value; }
        }
    }
}
