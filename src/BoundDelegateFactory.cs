using System;
using System.Reflection.Emit;

internal sealed class BoundDelegateFactory
{
	private DynamicMethod method;

	private Type delegateType;

	public BoundDelegateFactory(DynamicMethod method, Type delegateType)
	{
		this.method = method;
		this.delegateType = delegateType;
	}

	public Delegate Create(object target)
	{
		return method.CreateDelegate(delegateType, target);
	}
}
