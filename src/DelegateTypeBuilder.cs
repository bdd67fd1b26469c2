using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;

internal sealed class DelegateTypeBuilder
{
	private ModuleBuilder moduleBuilder;

	private Hashtable delegateTypes;

	public Module DynamicModule;

	public DelegateTypeBuilder()
	{
		delegateTypes = new Hashtable();
		string text = Guid.NewGuid().ToString();
		AssemblyName assemblyName = new AssemblyName(text);
		assemblyName.Version = new Version(1, 0, 0, 0);
		Type[] parameterTypes = new Type[2]
		{
			typeof(AssemblyName),
			typeof(AssemblyBuilderAccess)
		};
		MethodInfo methodInfo = typeof(AssemblyBuilder).GetMethod("DefineDynamicAssembly", parameterTypes);
		if (methodInfo == null)
		{
			methodInfo = typeof(AppDomain).GetMethod("DefineDynamicAssembly", parameterTypes);
		}
		AssemblyBuilder assemblyBuilder = (AssemblyBuilder)methodInfo.Invoke(AppDomain.CurrentDomain, new object[2]
		{
			assemblyName,
			AssemblyBuilderAccess.Run
		});
		moduleBuilder = assemblyBuilder.DefineDynamicModule(text);
		DynamicModule = moduleBuilder.Assembly.GetModules()[0];
	}

	internal Type GetDelegateType(rjqdi method, rjqes signature)
	{
		if (method.drqhv == null)
		{
			method.drqhv = BuildSignatureKey(signature.yptcp, signature.yptcq);
		}
		Type type = (Type)delegateTypes[method.drqhv];
		if (type != null)
		{
			return type;
		}
		type = DefineDelegateType(method.drqhv, signature.yptcp, signature.yptcq);
		delegateTypes[method.drqhv] = type;
		return type;
	}

	internal object CreateDelegateFactory(DynamicMethod method, Type delegateType)
	{
		string text = Guid.NewGuid().ToString();
		TypeBuilder typeBuilder = moduleBuilder.DefineType(text, TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass, typeof(object));
		Type methodFieldType = typeof(DynamicMethod);
		Type typeFieldType = typeof(Type);
		FieldBuilder methodField = typeBuilder.DefineField(text.Substring(0, 4), methodFieldType, FieldAttributes.Private);
		FieldBuilder typeField = typeBuilder.DefineField(text.Substring(4, 4), typeFieldType, FieldAttributes.Private);
		ConstructorBuilder constructorBuilder = typeBuilder.DefineConstructor(MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig, CallingConventions.Standard, new Type[2]
		{
			typeof(DynamicMethod),
			typeof(Type)
		});
		ConstructorInfo constructorInfo = typeof(object).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[0], null);
		ILGenerator iLGenerator = constructorBuilder.GetILGenerator();
		iLGenerator.Emit(OpCodes.Ldarg_0);
		iLGenerator.Emit(OpCodes.Call, constructorInfo);
		iLGenerator.Emit(OpCodes.Ldarg_0);
		iLGenerator.Emit(OpCodes.Ldarg_1);
		iLGenerator.Emit(OpCodes.Stfld, methodField);
		iLGenerator.Emit(OpCodes.Ldarg_0);
		iLGenerator.Emit(OpCodes.Ldarg_2);
		iLGenerator.Emit(OpCodes.Stfld, typeField);
		iLGenerator.Emit(OpCodes.Ret);
		iLGenerator = typeBuilder.DefineMethod(method.Name, MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig, typeof(Delegate), new Type[1]
		{
			typeof(object)
		}).GetILGenerator();
		MethodInfo createDelegateMethod = typeof(DynamicMethod).GetMethod("CreateDelegate", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[2]
		{
			typeof(Type),
			typeof(object)
		}, null);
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
		typeBuilder.DefineConstructor(MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig | MethodAttributes.RTSpecialName, CallingConventions.Standard, new Type[2]
		{
			typeof(object),
			typeof(IntPtr)
		}).SetImplementationFlags(MethodImplAttributes.CodeTypeMask);
		typeBuilder.DefineMethod("Invoke", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, returnType, parameterTypes).SetImplementationFlags(MethodImplAttributes.CodeTypeMask);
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
		stringBuilder.Append(returnType?.FullName);
		stringBuilder.Append("@");
		for (int i = 0; i < parameterTypes.Length; i++)
		{
			stringBuilder.Append(parameterTypes[i].FullName);
		}
		return stringBuilder.ToString();
	}
}
