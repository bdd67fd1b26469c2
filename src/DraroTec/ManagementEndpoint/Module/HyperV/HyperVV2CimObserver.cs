/*
 * Collects the results of an asynchronous CIM method call delivered through IObserver callbacks
 * and lets a caller block until the call finishes. OnNext gathers streamed instances and reads a
 * request state from the out-parameters. OnCompleted or OnError releases the wait, and GetResult
 * then hands back what was gathered. GetResult must be called before Dispose, because it waits on
 * the event that Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Microsoft.Management.Infrastructure;

using DraroTec.Modules.Helper.CIM;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{



    class HyperVV2CimObserver : IObserver<CimMethodResultBase>, IDisposable
    {
        private readonly ManualResetEventSlim _completedEvent = new ManualResetEventSlim(false);
        private readonly List<CimInstance> _instances = new List<CimInstance>();
        /// <summary>
        /// This stays Failed unless a method result carries a state property, so an error or a
        /// result without that property reports Failed.
        /// </summary>
        private RequestStateEnum _requestState = RequestStateEnum.Failed;

        private bool _disposed = false;


        /// <summary>
        /// Blocks with no timeout until OnCompleted or OnError runs. The list handed out is the
        /// observer's own, not a copy.
        /// </summary>
        public void GetResult(out List<CimInstance> instances, out RequestStateEnum requestState)
        {
            this._completedEvent.Wait();
            instances = this._instances;
            requestState = this._requestState;
        }

        public void Dispose()
        {
            // The flag makes repeated Dispose calls harmless.
            if (!_disposed)
            {
                this._completedEvent.Dispose();
                _disposed = true;
            }
        }




        public virtual void OnCompleted()
        {
            this._completedEvent.Set();
        }
        public virtual void OnError(Exception error)
        {
            Console.WriteLine("", error.Message);
            this._completedEvent.Set();
        }

        public virtual void OnNext(CimMethodResultBase value)
        {
            if (value is CimMethodStreamedResult)
            {
                CimMethodStreamedResult cimStream = (CimMethodStreamedResult)value;

                if (string.Equals(cimStream.ParameterName, "", StringComparison.OrdinalIgnoreCase))
                {
                    // Streamed items with a matching parameter name are cast to an instance array
                    // and appended in arrival order.
                    this._instances.AddRange((CimInstance[])cimStream.ItemValue);
                }
            }

            if (value is CimMethodResult methodResult && methodResult.OutParameters is not null)
            {
                CimInstance? instance = null;
                CimMethodParameter? objParam = null;

                objParam = methodResult.OutParameters[""];

                if (objParam is not null)
                {
                    instance = (CimInstance)objParam.Value;
                }

                // A second lookup follows, and when it finds a parameter, its value replaces the
                // instance from the first lookup.
                objParam = methodResult.OutParameters[""];

                if (objParam is not null)
                {
                    instance = (CimInstance)objParam.Value;
                }

                if (instance is not null)
                {
                    CimProperty? objProp = instance.CimInstanceProperties[""];
                    if (objProp is not null)
                    {
                        // The property value is cast straight to RequestStateEnum.
                        _requestState = (RequestStateEnum)objProp.Value;
                    }
                }
            }
        }
    }
}
