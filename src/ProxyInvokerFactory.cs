using System;
using System.Reflection;
using System.Reflection.Emit;

internal sealed class ProxyInvokerFactory
{
	internal static rjqem Create(DelegateTypeBuilder builder, rjqdi method, MethodBase target)
	{
		rjqes signature = new rjqes(builder.DynamicModule, target);
		DynamicMethod dynamicMethod = signature.fociz(method);
		Type delegateType = builder.GetDelegateType(method, signature);
		if (method.yptcb)
		{
			return new DirectInvoker(dynamicMethod.CreateDelegate(delegateType), method.yptcc);
		}
		object factory = builder.CreateDelegateFactory(dynamicMethod, delegateType);
		return new rjqep(dynamicMethod.Name, factory, method.yptcc);
	}
}
