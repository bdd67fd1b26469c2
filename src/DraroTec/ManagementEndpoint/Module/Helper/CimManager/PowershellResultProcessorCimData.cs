/*
 * Collects the results of an asynchronous CIM method call through the observer callbacks and hands
 * them to a caller that waits for them. OnNext adds streamed "ReturnValue" instances to a list and
 * reads a "state" property from the out parameters of a final method result into the status.
 * OnCompleted and OnError both release the wait handle that GetResults blocks on, so GetResults
 * returns only after the observed call has finished or failed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Management.Infrastructure;
using DraroTec.Modules.Helper.CIM;
namespace DraroTec.ManagementEndpoint.Module.Helper.CimManager;

internal class PowershellResultProcessorCimData : IObserver<CimMethodResultBase>, IDisposable
{
    private readonly ManualResetEventSlim _done = new(false);
    private readonly List<CimInstance> _results = new();
    /// <summary>
    /// The status starts as Failed, so it stays Failed when OnError ends the call or when no result
    /// carries a "state" property.
    /// </summary>
    private RequestStateEnum _status = RequestStateEnum.Failed;
    private bool _disposed;

    public void OnCompleted()
    {
        _done.Set();
    }

    public void OnError(Exception error)
    {
        Logger.Error("OnResultError", error.Message);
        _done.Set();
    }

    public void OnNext(CimMethodResultBase value)
    {
        if (value is CimMethodStreamedResult streamedResult &&
            string.Equals(streamedResult.ItemName, "ReturnValue", StringComparison.OrdinalIgnoreCase))
        {
            // The cast requires the streamed ReturnValue item to be a CimInstance array; any other
            // value type throws here.
            _results.AddRange((CimInstance[])streamedResult.ItemValue);
        }

        if (value is not CimMethodResult result || result.OutParameters == null)
        {
            return;
        }

        CimInstance retVal = null;
        if (result.OutParameters["ReturnValue"] is { } parOut)
        {
            retVal = (CimInstance)parOut.Value;
        }

        // When both out parameters are present, the instance from "Parameters" replaces the one
        // from "ReturnValue".
        parOut = result.OutParameters["Parameters"];
        if (parOut != null)
        {
            retVal = (CimInstance)parOut.Value;
        }

        if (retVal != null)
        {
            CimProperty pr = retVal.CimInstanceProperties["state"];
            if (pr != null)
            {
                // The property value is unboxed as int and cast to the enum, so a state of 2
                // becomes the member whose value is 2.
                _status = (RequestStateEnum)((int)pr.Value);
            }
        }
    }

    public void GetResults(out List<CimInstance> results, out RequestStateEnum state) {
        // Waits with no timeout until OnCompleted or OnError sets the event.
        _done.Wait();

        // Hands out the internal list itself rather than a copy.
        results = _results;
        state = _status;
    }

    public void Dispose() {
        if (!_disposed)
        {
            _done.Dispose();
            _disposed = true;
        }
    }
}
