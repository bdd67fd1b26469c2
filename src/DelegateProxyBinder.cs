using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

internal class DelegateProxyBinder
{
	private const int TypeTokenKey = 0x3622A059;

	private const int MethodTokenKey = 0x51CDC224;

	private const int ConstructorTokenKey = 0x5262BB1B;

	private const int FieldTokenKey = 0x19033355;

	private static ModuleHandle moduleHandle;

	static DelegateProxyBinder()
	{
		moduleHandle = typeof(DelegateProxyBinder).Assembly.ManifestModule.ModuleHandle;
	}

	public static void BindMethod(int typeToken, int methodToken, int fieldToken)
	{
		RuntimeTypeHandle typeHandle = moduleHandle.ResolveTypeHandle(typeToken ^ TypeTokenKey);
		RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle(methodToken ^ MethodTokenKey);
		FieldInfo fieldFromHandle = FieldInfo.GetFieldFromHandle(moduleHandle.ResolveFieldHandle(fieldToken ^ FieldTokenKey));
		Type typeFromHandle = Type.GetTypeFromHandle(typeHandle);
		MethodInfo method = (MethodInfo)MethodBase.GetMethodFromHandle(methodHandle);
		AssignMethodDelegate(fieldFromHandle, typeFromHandle, method);
	}

	public static void BindGenericMethod(int typeToken, int methodToken, int declaringTypeToken, int fieldToken)
	{
		RuntimeTypeHandle typeHandle = moduleHandle.ResolveTypeHandle(typeToken ^ TypeTokenKey);
		FieldInfo fieldFromHandle = FieldInfo.GetFieldFromHandle(moduleHandle.ResolveFieldHandle(fieldToken ^ FieldTokenKey));
		Type typeFromHandle = Type.GetTypeFromHandle(typeHandle);
		MethodInfo method = (MethodInfo)MethodBase.GetMethodFromHandle(moduleHandle.ResolveMethodHandle(methodToken ^ MethodTokenKey), moduleHandle.ResolveTypeHandle(declaringTypeToken ^ TypeTokenKey));
		AssignMethodDelegate(fieldFromHandle, typeFromHandle, method);
	}

	public static void BindConstructor(int typeToken, int constructorToken, int fieldToken)
	{
		RuntimeTypeHandle typeHandle = moduleHandle.ResolveTypeHandle(typeToken ^ TypeTokenKey);
		RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle(constructorToken ^ ConstructorTokenKey);
		FieldInfo fieldFromHandle = FieldInfo.GetFieldFromHandle(moduleHandle.ResolveFieldHandle(fieldToken ^ FieldTokenKey));
		Type typeFromHandle = Type.GetTypeFromHandle(typeHandle);
		ConstructorInfo constructor = (ConstructorInfo)MethodBase.GetMethodFromHandle(methodHandle);
		AssignConstructorDelegate(fieldFromHandle, typeFromHandle, constructor);
	}

	public static void BindGenericConstructor(int typeToken, int constructorToken, int declaringTypeToken, int fieldToken)
	{
		RuntimeTypeHandle typeHandle = moduleHandle.ResolveTypeHandle(typeToken ^ TypeTokenKey);
		FieldInfo fieldFromHandle = FieldInfo.GetFieldFromHandle(moduleHandle.ResolveFieldHandle(fieldToken ^ FieldTokenKey));
		Type typeFromHandle = Type.GetTypeFromHandle(typeHandle);
		ConstructorInfo constructor = (ConstructorInfo)MethodBase.GetMethodFromHandle(moduleHandle.ResolveMethodHandle(constructorToken ^ ConstructorTokenKey), moduleHandle.ResolveTypeHandle(declaringTypeToken ^ TypeTokenKey));
		AssignConstructorDelegate(fieldFromHandle, typeFromHandle, constructor);
	}

	private static void AssignMethodDelegate(FieldInfo field, Type delegateType, MethodInfo method)
	{
		if (!method.IsStatic)
		{
			ParameterInfo[] parameters = method.GetParameters();
			int count = parameters.Length + 1;
			Type[] parameterTypes = new Type[count];
			parameterTypes[0] = (method.DeclaringType.IsValueType ? method.DeclaringType.MakeByRefType() : typeof(object));
			for (int i = 1; i < count; i++)
			{
				parameterTypes[i] = parameters[i - 1].ParameterType;
			}
			DynamicMethod dynamicMethod = new DynamicMethod(string.Empty, method.ReturnType, parameterTypes, delegateType, skipVisibility: true);
			ILGenerator iLGenerator = dynamicMethod.GetILGenerator();
			iLGenerator.Emit(OpCodes.Ldarg_0);
			EmitLoadArguments(iLGenerator, 1, count);
			iLGenerator.Emit(field.IsAssembly ? OpCodes.Callvirt : OpCodes.Call, method);
			iLGenerator.Emit(OpCodes.Ret);
			field.SetValue(null, dynamicMethod.CreateDelegate(delegateType));
		}
		else
		{
			field.SetValue(null, Delegate.CreateDelegate(field.FieldType, method));
		}
	}

	private static void AssignConstructorDelegate(FieldInfo field, Type delegateType, ConstructorInfo constructor)
	{
		ParameterInfo[] parameters = constructor.GetParameters();
		int count = parameters.Length;
		Type[] parameterTypes = new Type[count];
		for (int i = 0; i < count; i++)
		{
			parameterTypes[i] = parameters[i].ParameterType;
		}
		DynamicMethod dynamicMethod = new DynamicMethod(string.Empty, constructor.DeclaringType, parameterTypes, delegateType, skipVisibility: true);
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
