using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

internal sealed class DelegateInvokerFactory
{
	internal static qntls Create(DynamicDelegateFactory factory, qntko descriptor, MethodBase target)
	{
		qntkm signature = new qntkm(factory.DynamicModule, target);
		DynamicMethod method = signature.amlhz(descriptor);
		Type delegateType = factory.GetDelegateType(descriptor, signature);
		if (!descriptor.flort)
		{
			object delegateFactory = factory.CreateDelegateFactory(method, delegateType);
			return new qntlv(method.Name, delegateFactory, descriptor.floru);
		}
		return new qntlu(method.CreateDelegate(delegateType), descriptor.floru);
	}
}
