using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Text;

internal sealed class DynamicDelegateFactory
{
	private ModuleBuilder moduleBuilder;

	private Hashtable delegateTypes;

	public Module DynamicModule;

	public DynamicDelegateFactory()
	{
		delegateTypes = new Hashtable();
		string name = Guid.NewGuid().ToString();
		AssemblyName assemblyName = new AssemblyName(name);
		assemblyName.Version = new Version(1, 0, 0, 0);
		Type[] parameterTypes = new Type[2]
		{
			typeof(AssemblyName),
			typeof(AssemblyBuilderAccess)
		};
		MethodInfo method = typeof(AssemblyBuilder).GetMethod("DefineDynamicAssembly", parameterTypes);
		if (method == null)
		{
			method = typeof(AppDomain).GetMethod("DefineDynamicAssembly", parameterTypes);
		}
		AssemblyBuilder assemblyBuilder = (AssemblyBuilder)method.Invoke(AppDomain.CurrentDomain, new object[2]
		{
			assemblyName,
			AssemblyBuilderAccess.Run
		});
		moduleBuilder = assemblyBuilder.DefineDynamicModule(name);
		DynamicModule = moduleBuilder.Assembly.GetModules()[0];
	}

	internal Type GetDelegateType(qntko descriptor, qntkm signature)
	{
		if (descriptor.qrbfl == null)
		{
			descriptor.qrbfl = BuildSignatureKey(signature.florp, signature.florq);
		}
		if (delegateTypes[descriptor.qrbfl] is Type result)
		{
			return result;
		}
		result = DefineDelegateType(descriptor.qrbfl, signature.florp, signature.florq);
		delegateTypes[descriptor.qrbfl] = result;
		return result;
	}

	internal object CreateDelegateFactory(DynamicMethod method, Type delegateType)
	{
		string name = Guid.NewGuid().ToString();
		TypeBuilder typeBuilder = moduleBuilder.DefineType(name, TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass, typeof(object));
		FieldBuilder methodField = typeBuilder.DefineField(name.Substring(0, 4), typeof(DynamicMethod), FieldAttributes.Private);
		FieldBuilder typeField = typeBuilder.DefineField(name.Substring(4, 4), typeof(Type), FieldAttributes.Private);
		ConstructorBuilder constructorBuilder = typeBuilder.DefineConstructor(MethodAttributes.HideBySig | MethodAttributes.Family | MethodAttributes.FamANDAssem, CallingConventions.Standard, new Type[2]
		{
			typeof(DynamicMethod),
			typeof(Type)
		});
		ConstructorInfo constructor = typeof(object).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[0], null);
		ILGenerator iLGenerator = constructorBuilder.GetILGenerator();
		iLGenerator.Emit(OpCodes.Ldarg_0);
		iLGenerator.Emit(OpCodes.Call, constructor);
		iLGenerator.Emit(OpCodes.Ldarg_0);
		iLGenerator.Emit(OpCodes.Ldarg_1);
		iLGenerator.Emit(OpCodes.Stfld, methodField);
		iLGenerator.Emit(OpCodes.Ldarg_0);
		iLGenerator.Emit(OpCodes.Ldarg_2);
		iLGenerator.Emit(OpCodes.Stfld, typeField);
		iLGenerator.Emit(OpCodes.Ret);
		iLGenerator = typeBuilder.DefineMethod(method.Name, MethodAttributes.HideBySig | MethodAttributes.Family | MethodAttributes.FamANDAssem, typeof(Delegate), new Type[1] { typeof(object) }).GetILGenerator();
		MethodInfo createDelegateMethod = typeof(DynamicMethod).GetMethod("CreateDelegate", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[2] { typeof(Type), typeof(object) }, null);
		iLGenerator.Emit(OpCodes.Ldarg_0);
		iLGenerator.Emit(OpCodes.Ldfld, methodField);
		iLGenerator.Emit(OpCodes.Ldarg_0);
		iLGenerator.Emit(OpCodes.Ldfld, typeField);
		iLGenerator.Emit(OpCodes.Ldarg_1);
		iLGenerator.Emit(OpCodes.Callvirt, createDelegateMethod);
		iLGenerator.Emit(OpCodes.Ret);
		return Activator.CreateInstance(typeBuilder.CreateType(), method, delegateType);
	}

	private Type DefineDelegateType(string name, Type returnType, Type[] parameterTypes)
	{
		TypeBuilder typeBuilder = moduleBuilder.DefineType(name, TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass, typeof(MulticastDelegate));
		ConstructorBuilder constructorBuilder = typeBuilder.DefineConstructor(MethodAttributes.HideBySig | MethodAttributes.Family | MethodAttributes.FamANDAssem | MethodAttributes.RTSpecialName, CallingConventions.Standard, new Type[2]
		{
			typeof(object),
			typeof(nint)
		});
		constructorBuilder.SetImplementationFlags(MethodImplAttributes.Runtime | MethodImplAttributes.Managed);
		MethodBuilder methodBuilder = typeBuilder.DefineMethod("Invoke", MethodAttributes.HideBySig | MethodAttributes.Family | MethodAttributes.FamANDAssem | MethodAttributes.Virtual | MethodAttributes.NewSlot, returnType, parameterTypes);
		methodBuilder.SetImplementationFlags(MethodImplAttributes.Runtime | MethodImplAttributes.Managed);
		return typeBuilder.CreateType();
	}

	private static string BuildSignatureKey(Type returnType, Type[] parameterTypes)
	{
		if (parameterTypes.Length == 0)
		{
			if (returnType == null)
			{
				return "@";
			}
			return returnType.FullName + "@";
		}
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(returnType.FullName);
		stringBuilder.Append("@");
		for (int i = 0; i < parameterTypes.Length; i++)
		{
			stringBuilder.Append(parameterTypes[i].FullName);
		}
		return stringBuilder.ToString();
	}
}
