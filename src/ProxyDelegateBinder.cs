using System;
using System.Reflection;
using System.Reflection.Emit;

internal class ProxyDelegateBinder
{
	private const int TypeTokenKey = 1631829316;

	private const int MethodTokenKey = 1276590036;

	private const int ConstructorTokenKey = 1822350708;

	private const int FieldTokenKey = 1005829597;

	private static ModuleHandle moduleHandle;

	static ProxyDelegateBinder()
	{
		moduleHandle = typeof(ProxyDelegateBinder).Assembly.ManifestModule.ModuleHandle;
	}

	public static void BindMethod(int typeToken, int methodToken, int fieldToken)
	{
		RuntimeTypeHandle runtimeTypeHandle = moduleHandle.ResolveTypeHandle(typeToken ^ TypeTokenKey);
		RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle(methodToken ^ MethodTokenKey);
		FieldInfo fieldFromHandle = FieldInfo.GetFieldFromHandle(moduleHandle.ResolveFieldHandle(fieldToken ^ FieldTokenKey));
		Type typeFromHandle = Type.GetTypeFromHandle(runtimeTypeHandle);
		MethodInfo methodInfo = (MethodInfo)MethodBase.GetMethodFromHandle(runtimeMethodHandle);
		SetMethodDelegate(fieldFromHandle, typeFromHandle, methodInfo);
	}

	public static void BindMethodInType(int typeToken, int methodToken, int declaringTypeToken, int fieldToken)
	{
		RuntimeTypeHandle runtimeTypeHandle = moduleHandle.ResolveTypeHandle(typeToken ^ TypeTokenKey);
		FieldInfo fieldFromHandle = FieldInfo.GetFieldFromHandle(moduleHandle.ResolveFieldHandle(fieldToken ^ FieldTokenKey));
		Type typeFromHandle = Type.GetTypeFromHandle(runtimeTypeHandle);
		MethodInfo methodInfo = (MethodInfo)MethodBase.GetMethodFromHandle(moduleHandle.ResolveMethodHandle(methodToken ^ MethodTokenKey), moduleHandle.ResolveTypeHandle(declaringTypeToken ^ TypeTokenKey));
		SetMethodDelegate(fieldFromHandle, typeFromHandle, methodInfo);
	}

	public static void BindConstructor(int typeToken, int constructorToken, int fieldToken)
	{
		RuntimeTypeHandle runtimeTypeHandle = moduleHandle.ResolveTypeHandle(typeToken ^ TypeTokenKey);
		RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle(constructorToken ^ ConstructorTokenKey);
		FieldInfo fieldFromHandle = FieldInfo.GetFieldFromHandle(moduleHandle.ResolveFieldHandle(fieldToken ^ FieldTokenKey));
		Type typeFromHandle = Type.GetTypeFromHandle(runtimeTypeHandle);
		ConstructorInfo constructorInfo = (ConstructorInfo)MethodBase.GetMethodFromHandle(runtimeMethodHandle);
		SetConstructorDelegate(fieldFromHandle, typeFromHandle, constructorInfo);
	}

	public static void BindConstructorInType(int typeToken, int constructorToken, int declaringTypeToken, int fieldToken)
	{
		RuntimeTypeHandle runtimeTypeHandle = moduleHandle.ResolveTypeHandle(typeToken ^ TypeTokenKey);
		FieldInfo fieldFromHandle = FieldInfo.GetFieldFromHandle(moduleHandle.ResolveFieldHandle(fieldToken ^ FieldTokenKey));
		Type typeFromHandle = Type.GetTypeFromHandle(runtimeTypeHandle);
		ConstructorInfo constructorInfo = (ConstructorInfo)MethodBase.GetMethodFromHandle(moduleHandle.ResolveMethodHandle(constructorToken ^ ConstructorTokenKey), moduleHandle.ResolveTypeHandle(declaringTypeToken ^ TypeTokenKey));
		SetConstructorDelegate(fieldFromHandle, typeFromHandle, constructorInfo);
	}

	private static void SetMethodDelegate(FieldInfo field, Type delegateType, MethodInfo method)
	{
		if (method.IsStatic)
		{
			field.SetValue(null, Delegate.CreateDelegate(field.FieldType, method));
			return;
		}
		ParameterInfo[] parameters = method.GetParameters();
		int count = parameters.Length + 1;
		Type[] parameterTypes = new Type[count];
		parameterTypes[0] = ((!method.DeclaringType.IsValueType) ? typeof(object) : method.DeclaringType.MakeByRefType());
		for (int i = 1; i < count; i++)
		{
			parameterTypes[i] = parameters[i - 1].ParameterType;
		}
		DynamicMethod dynamicMethod = new DynamicMethod(string.Empty, method.ReturnType, parameterTypes, delegateType, true);
		ILGenerator iLGenerator = dynamicMethod.GetILGenerator();
		iLGenerator.Emit(OpCodes.Ldarg_0);
		EmitLoadArguments(iLGenerator, 1, count);
		iLGenerator.Emit(field.IsAssembly ? OpCodes.Callvirt : OpCodes.Call, method);
		iLGenerator.Emit(OpCodes.Ret);
		field.SetValue(null, dynamicMethod.CreateDelegate(delegateType));
	}

	private static void SetConstructorDelegate(FieldInfo field, Type delegateType, ConstructorInfo constructor)
	{
		ParameterInfo[] parameters = constructor.GetParameters();
		int count = parameters.Length;
		Type[] parameterTypes = new Type[count];
		for (int i = 0; i < count; i++)
		{
			parameterTypes[i] = parameters[i].ParameterType;
		}
		DynamicMethod dynamicMethod = new DynamicMethod(string.Empty, constructor.DeclaringType, parameterTypes, delegateType, true);
		ILGenerator iLGenerator = dynamicMethod.GetILGenerator();
		EmitLoadArguments(iLGenerator, 0, count);
		iLGenerator.Emit(OpCodes.Newobj, constructor);
		iLGenerator.Emit(OpCodes.Ret);
		field.SetValue(null, dynamicMethod.CreateDelegate(delegateType));
	}

	private static void EmitLoadArguments(ILGenerator generator, int first, int end)
	{
		for (int i = first; i < end; i++)
		{
			switch (i)
			{
			case 0:
				generator.Emit(OpCodes.Ldarg_0);
				break;
			case 1:
				generator.Emit(OpCodes.Ldarg_1);
				break;
			case 2:
				generator.Emit(OpCodes.Ldarg_2);
				break;
			case 3:
				generator.Emit(OpCodes.Ldarg_3);
				break;
			default:
				generator.Emit(OpCodes.Ldarg_S, (byte)i);
				break;
			}
		}
	}
}
