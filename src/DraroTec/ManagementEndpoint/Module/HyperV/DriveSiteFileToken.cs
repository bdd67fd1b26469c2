/*
 * Event arguments that carry a Process and an Exception, plus a flag exposed as ReadOnly. The flag
 * starts true when a table value is nonzero, and callers can overwrite it.
 */
using System;
using System.Diagnostics;
using RoyalUtils;
using RoyalCommon.Server.DraroTec;
namespace DraroTec.ManagementEndpoint.Module.HyperV
{
	sealed class DriveSiteFileToken : EventArgs
	{
        internal Process response;
        internal Exception error;
        internal bool ConnectionCreated;
		internal DriveSiteFileToken(Process response, Exception errorPageUrl)
		{
            // A nonzero table entry gives true; zero gives false.
            ConnectionCreated = ConditionResolverFileToken.IncreaseReference(5392) != 0; this.response = response;
            error = errorPageUrl;
		}
		public Process Response
		{
			get { return response; }
		}

        public Exception Error
		{
			get { return error; }
		}

        public bool ReadOnly
        {
            get { return ConnectionCreated; }
			set { ConnectionCreated = value; }
		}
	}
}
