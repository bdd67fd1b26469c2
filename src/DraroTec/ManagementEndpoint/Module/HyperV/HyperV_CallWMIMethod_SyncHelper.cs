/*
 * Collects the results of an asynchronous CIM method call and lets a caller block until the call
 * ends. OnNext gathers streamed instances and reads a request state from the final out-parameters.
 * OnCompleted or OnError then releases WaitUntilAndReturnCurrentItem. Dispose should come only
 * after the wait has returned.
 */
using Microsoft.Management.Infrastructure;
using System;
using System.Collections.Generic;
using System.Threading;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    internal class HyperV_CallWMIMethod_SyncHelper : IObserver<CimMethodResultBase>, IDisposable
    {
        private readonly ManualResetEventSlim done = new ManualResetEventSlim(false);
        private readonly List<CimInstance> raw = new List<CimInstance>();
        /// <summary>
        /// Stays Failed unless a final result carries the state property.
        /// </summary>
        private DraroTec.Modules.Helper.CIM.RequestStateEnum requestState = DraroTec.Modules.Helper.CIM.RequestStateEnum.Failed;

        public void OnCompleted()
        {
            done.Set();
        }

        public void OnError(Exception error)
        {
            // An error still sets the event, so the waiter wakes up and sees whatever was gathered
            // so far.
            Console.WriteLine(StringTable.Get(27136), error.Message);
            done.Set();
        }

        public void OnNext(CimMethodResultBase value)
        {

            // Only streamed items whose parameter name matches the table string, compared without
            // regard to case, are added.
            if (((value as CimMethodStreamedResult) is not null) && ((value as CimMethodStreamedResult).ParameterName.Equals(StringTable.Get(26679), StringComparison.OrdinalIgnoreCase)))
            {
                raw.AddRange((CimInstance[])(value as CimMethodStreamedResult).ItemValue);
            }
            if (((value as CimMethodResult) is not null) && (((value as CimMethodResult).OutParameters) is not null))
            {
                CimInstance i = null;
                CimMethodParameter p = null;

                p = (value as CimMethodResult).OutParameters[StringTable.Get(26652)];
                if (p is not null)
                {
                    i = (CimInstance)p.Value;
                }

                // If both out-parameters are present, this second one replaces the instance taken
                // from the first.
                p = (value as CimMethodResult).OutParameters[StringTable.Get(26639)];
                if (p is not null)
                {
                    i = (CimInstance)p.Value;
                }

                if (i is not null)
                {
                    var stateProperty = i.CimInstanceProperties[StringTable.Get(26751)];
                    if (stateProperty is not null)
                    {
                        requestState = (DraroTec.Modules.Helper.CIM.RequestStateEnum)stateProperty.Value;
                    }
                }
            }
        }

        public void WaitUntilAndReturnCurrentItem(out List<CimInstance> raws, out DraroTec.Modules.Helper.CIM.RequestStateEnum state)
        {
            // This wait has no timeout, so it returns only after OnCompleted or OnError. The list
            // handed out is the internal list itself.
            done.Wait();
            raws = raw;
            state = requestState;
        }

        public void Dispose()
        {
            // The flag makes repeated Dispose calls harmless.
            if (!disposed)
            {
                done.Dispose();
                disposed = true;
            }
        }

        private bool disposed = false;
    }
}
