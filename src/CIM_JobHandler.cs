/*
 * Collects the outcome of an asynchronous CIM method call as an observer. OnNext gathers the
 * streamed instances and the reported job state, and OnCompleted or OnError releases the wait
 * handle. WaitForResult blocks the caller until that release and then hands back both results.
 * Dispose must come after WaitForResult, because it frees the handle that the wait depends on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Management.Infrastructure;
using DraroTec.Modules.Helper.CIM;

internal class CIM_JobHandler : IObserver<CimMethodResultBase>, IDisposable
{
	private readonly ManualResetEventSlim _watcher = new ManualResetEventSlim(initialState: false);

	private readonly List<CimInstance> _results = new List<CimInstance>();

	/// <summary>
	/// The result stays Failed unless some out parameter carries a JobState property.
	/// </summary>
	private RequestStateEnum _result = RequestStateEnum.Failed;

	private bool disposedValue;

	public virtual void OnCompleted()
	{
		_watcher.Set();
	}

	public virtual void OnError(Exception e)
	{
		Console.WriteLine("Failed to fetch remote instances.", e.Message);
		_watcher.Set();
	}

	public virtual void OnNext(CimMethodResultBase result)
	{
		if (result is CimMethodStreamedResult cimMethodStreamedResult && string.Equals(cimMethodStreamedResult.ParameterName, "Instances", StringComparison.OrdinalIgnoreCase))
		{
			_results.AddRange((CimInstance[])cimMethodStreamedResult.ItemValue);
		}
		CimMethodResult cimMethodResult = result as CimMethodResult;
		if (cimMethodResult != null && cimMethodResult.OutParameters != null)
		{
			CimInstance cimInstance = null;
			CimMethodParameter cimMethodParameter = cimMethodResult.OutParameters["Job"];
			if (cimMethodParameter != null)
			{
				cimInstance = (CimInstance)cimMethodParameter.Value;
			}
			// When both a Job and an Instances out parameter are present, the JobState is read
			// from the Instances one.
			cimMethodParameter = cimMethodResult.OutParameters["Instances"];
			if (cimMethodParameter != null)
			{
				cimInstance = (CimInstance)cimMethodParameter.Value;
			}
			if (cimInstance != null)
			{
				CimProperty cimProperty = cimInstance.CimInstanceProperties["JobState"];
				if (cimProperty != null)
				{
					_result = (RequestStateEnum)cimProperty.Value;
				}
			}
		}
	}

	public void WaitForResult(out List<CimInstance> results, out RequestStateEnum result)
	{
		// This blocks until OnCompleted or OnError has run, and it does not time out.
		_watcher.Wait();
		// The caller gets the internal list itself, not a copy.
		results = _results;
		result = _result;
	}

	public void Dispose()
	{
		if (!disposedValue)
		{
			_watcher.Dispose();
			disposedValue = true;
		}
	}
}
