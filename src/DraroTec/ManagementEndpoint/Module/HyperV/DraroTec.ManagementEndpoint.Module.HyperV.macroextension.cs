/*
 * Two sealed EventArgs types each pair an outcome with an exception: one carries an
 * HttpWebRequest, the other a boolean result. Each is filled through its constructor and read
 * through Context and _Exception.
 */
using System;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    internal sealed class PcitureStreamFileToken : EventArgs
    {
        internal System.Net.HttpWebRequest request;

        internal Exception _internalException;

        /// <summary>
        /// Stores both arguments as given, without null checks, so either one may be null.
        /// </summary>
        internal PcitureStreamFileToken(System.Net.HttpWebRequest request, Exception error)
        {
            this.request = request;
            this._internalException = error;
        }

        public System.Net.HttpWebRequest Context
        {
            get { return request; }
        }

        public Exception _Exception
        {
            get { return _internalException; }
        }
    }

    internal sealed class IconSettingsFileToken : EventArgs
    {
        internal bool result;

        internal Exception _internalException;

        /// <summary>
        /// Nothing links result to error, so a caller may pass any combination.
        /// </summary>
        public IconSettingsFileToken(bool result, Exception error)
        {
            this.result = result;
            this._internalException = error;
        }

        public bool Context
        {
            get { return result; }
        }

        public Exception _Exception
        {
            get { return _internalException; }
        }
    }
}
