/*
 * Event arguments carrying a string dictionary and an exception. The properties Credentials and
 * TextOutput return those two fields exactly as stored, and the class never copies or checks them.
 */
using System;
using System.Collections.Generic;
namespace DraroTec.ManagementEndpoint.Module.HyperV
{
	sealed class PartitionDictionaryFileToken : EventArgs
	{
        internal Dictionary<String, String> info;
        internal Exception error;
        internal PartitionDictionaryFileToken(Dictionary<String, String> info, Exception exception)
        {
            this.info = info;
            error = exception;
        }
        public Dictionary<String, String> Credentials
        {
            get { return info; }
        }
		public Exception TextOutput
		{
			get { return error; }
		}
	}
}
