/*
 * Event arguments carrying a Process and an Exception as read-only values, plus a readOnly flag.
 * The flag's starting value is nonzero-tested from the constant table, and unlike the other two,
 * it can be changed through its public setter.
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
        internal bool readOnly;
		internal DriveSiteFileToken(Process response, Exception error)
		{
            readOnly = ConditionResolverFileToken.IncreaseReference(5392) != 0; this.response = response;
            this.error = error;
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
            get { return readOnly; }
			set { readOnly = value; }
		}
	}
}
