/*
 * Collects the outcome of one CIM method call pushed to it through IObserver. OnNext appends
 * streamed CimInstance arrays to a shared list and reads a job state from a full method result.
 * OnCompleted and OnError both hand the completion event to a helper. WaitForResult hands that
 * same event to another helper before it reads the list and the last recorded state, so results
 * are read only after that call. Dispose passes the event on once, guarded by a flag.
 */
using System;
using Microsoft.Management.Infrastructure.Options;

internal class CimMethodResultObserver : System.IObserver<Microsoft.Management.Infrastructure.CimMethodResultBase>, System.IDisposable
{
    private bool disposed;

    public virtual void OnCompleted()
    {
        dfpotk.dfpofk(completedEvent);
    }

    public virtual void OnError(System.Exception exception)
    {
        // The exception is reported through a helper, then the event is handed on exactly as in
        // OnCompleted, so both endings reach it the same way. requestState keeps whatever OnNext
        // last set, which is Failed by default.
        dfpogg.dfpofk(jwewg.odepi(19801), dfpotl.dfpofk(exception));
        dfpotk.dfpofk(completedEvent);
    }

    public virtual void OnNext(Microsoft.Management.Infrastructure.CimMethodResultBase value)
    {
        Microsoft.Management.Infrastructure.CimMethodStreamedResult streamedResult = value as Microsoft.Management.Infrastructure.CimMethodStreamedResult;
        // Only streamed results whose value from dfpotm matches a fixed string (ordinal, ignoring
        // case) are added, and the cast expects that result's value to be a CimInstance array.
        if (streamedResult != null && dfpotn.dfpofk(dfpotm.dfpofk(streamedResult), jwewg.odepi(19833), System.StringComparison.OrdinalIgnoreCase))
        {
            dfpotp.dfpofk(instances, (Microsoft.Management.Infrastructure.CimInstance[])dfpoto.dfpofk(streamedResult));
        }

        Microsoft.Management.Infrastructure.CimMethodResult methodResult = value as Microsoft.Management.Infrastructure.CimMethodResult;
        if (methodResult != null && dfpomk.dfpofk(methodResult) != null)
        {
            Microsoft.Management.Infrastructure.CimInstance job = null;
            Microsoft.Management.Infrastructure.CimMethodParameter parameter = null;
            parameter = dfpoml.dfpofk(dfpomk.dfpofk(methodResult), jwewg.odepi(19816));
            if (parameter != null)
            {
                job = (Microsoft.Management.Infrastructure.CimInstance)dfpomj.dfpofk(parameter);
            }

            // The second lookup runs after the first and overwrites job when it is found, so if
            // both output parameters are present the second one wins.
            parameter = dfpoml.dfpofk(dfpomk.dfpofk(methodResult), jwewg.odepi(19867));
            if (parameter != null)
            {
                job = (Microsoft.Management.Infrastructure.CimInstance)dfpomj.dfpofk(parameter);
            }

            if (job != null)
            {
                Microsoft.Management.Infrastructure.CimProperty stateProperty = dfpohi.dfpofk(dfpohh.dfpofk(job), jwewg.odepi(19851));
                if (stateProperty != null)
                {
                    // The property value is cast straight to RequestStateEnum, so it must hold a
                    // value of that enum's underlying type.
                    requestState = (DraroTec.Modules.Helper.CIM.RequestStateEnum)dfpohj.dfpofk(stateProperty);
                }
            }
        }
    }

    public void WaitForResult(out System.Collections.Generic.List<Microsoft.Management.Infrastructure.CimInstance> results, out DraroTec.Modules.Helper.CIM.RequestStateEnum state)
    {
        dfpotq.dfpofk(completedEvent);
        // results refers to the same list object as the field, not a copy.
        results = instances;
        state = requestState;
    }

    public void Dispose()
    {
        // The flag makes a second Dispose call do nothing.
        if (!disposed)
        {
            dfpotr.dfpofk(completedEvent);
            disposed = true;
        }
    }

    private readonly System.Threading.ManualResetEventSlim completedEvent = dfpots.dfpofk(false);
    private readonly System.Collections.Generic.List<Microsoft.Management.Infrastructure.CimInstance> instances = dfpott.dfpofk();
    /// <summary>
    /// Stays Failed unless OnNext finds a state property on a returned job instance.
    /// </summary>
    private DraroTec.Modules.Helper.CIM.RequestStateEnum requestState = DraroTec.Modules.Helper.CIM.RequestStateEnum.Failed;
}
