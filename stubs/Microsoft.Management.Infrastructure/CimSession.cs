/*
 * Stand-in for Microsoft.Management.Infrastructure: CimSession. Instead of WS-Man, a session
 * talks to an in-process stand-in of a Windows host running Hyper-V (see HyperVHost.cs), whose
 * state lives in a JSON file read at every operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Management.Infrastructure.Options;

namespace Microsoft.Management.Infrastructure;

public class CimSession : IDisposable
{
	// One operation at a time, so a state change is read, applied and written back whole.
	static readonly object gate = new object();

	readonly string computerName;

	CimSession(string computerName)
	{
		this.computerName = computerName;
	}

	public static CimSession Create(string computerName)
	{
		return new CimSession(computerName);
	}

	public static CimSession Create(string computerName, CimSessionOptions options)
	{
		return new CimSession(computerName);
	}

	// As with the real library, the query runs when the result is enumerated.
	public IEnumerable<CimInstance> QueryInstances(string namespaceName, string queryDialect, string queryExpression)
	{
		return Deferred(() => Run(namespaceName, host =>
		{
			if (!string.Equals(queryDialect, "WQL", StringComparison.OrdinalIgnoreCase))
				throw new CimException(NativeErrorCode.NotSupported, "The query dialect '" + queryDialect + "' is not supported; use WQL.");
			WqlQuery query = WqlQuery.Parse(queryExpression);
			return host.Instances(query.ClassName).Where(query.Where).ToList();
		}));
	}

	public IEnumerable<CimInstance> EnumerateAssociatedInstances(string namespaceName, CimInstance sourceInstance, string associationClassName, string resultClassName, string sourceRole, string resultRole)
	{
		return Deferred(() => Run(namespaceName, host => host.Associated(sourceInstance, associationClassName, resultClassName, sourceRole, resultRole)));
	}

	public CimInstance GetInstance(string namespaceName, CimInstance instanceId)
	{
		return Run(namespaceName, host => host.Find(instanceId));
	}

	public CimMethodResult InvokeMethod(CimInstance instance, string methodName, CimMethodParametersCollection methodParameters)
	{
		if (instance == null)
			throw new CimException(NativeErrorCode.InvalidParameter, "The instance on which to invoke '" + methodName + "' is null.");
		return InvokeMethod(instance.CimSystemProperties.Namespace, instance, methodName, methodParameters);
	}

	public CimMethodResult InvokeMethod(string namespaceName, CimInstance instance, string methodName, CimMethodParametersCollection methodParameters)
	{
		return Run(namespaceName, host => host.Invoke(instance, methodName, methodParameters));
	}

	public CimMethodResult InvokeMethod(string namespaceName, string className, string methodName, CimMethodParametersCollection methodParameters)
	{
		return Run(namespaceName, host => host.InvokeStatic(className, methodName));
	}

	public IObservable<CimMethodResultBase> InvokeMethodAsync(string namespaceName, CimInstance instance, string methodName, CimMethodParametersCollection methodParameters, CimOperationOptions options)
	{
		return new MethodObservable(() => InvokeMethod(namespaceName, instance, methodName, methodParameters));
	}

	public void Dispose()
	{
	}

	T Run<T>(string namespaceName, Func<HyperVHost, T> operation)
	{
		lock (gate)
			return operation(HyperVHost.Connect(computerName, namespaceName));
	}

	static IEnumerable<CimInstance> Deferred(Func<List<CimInstance>> operation)
	{
		foreach (CimInstance instance in operation())
			yield return instance;
	}

	// Like the real library, the method runs when an observer subscribes.
	sealed class MethodObservable : IObservable<CimMethodResultBase>, IDisposable
	{
		readonly Func<CimMethodResult> invoke;

		public MethodObservable(Func<CimMethodResult> invoke)
		{
			this.invoke = invoke;
		}

		public IDisposable Subscribe(IObserver<CimMethodResultBase> observer)
		{
			CimMethodResult result;
			try
			{
				result = invoke();
			}
			catch (Exception exception)
			{
				observer.OnError(exception);
				return this;
			}
			observer.OnNext(result);
			observer.OnCompleted();
			return this;
		}

		public void Dispose()
		{
		}
	}
}
