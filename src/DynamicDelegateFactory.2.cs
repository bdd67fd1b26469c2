/*
 * Emits types into a private in-memory dynamic assembly: delegate types that match a return type
 * and parameter list, and small factory objects that turn a DynamicMethod into a delegate of a
 * given type. The constructor must run first, because both emitting paths define their types in
 * the module it creates. GetDelegateType derives a string key from the signature, stores it on the
 * call site, and uses it both as the cache key and as the name of the emitted delegate type, so
 * each distinct key is emitted once per factory.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

internal sealed class DynamicDelegateFactory
{
	public DynamicDelegateFactory()
	{
		// Maps signature keys to delegate types already emitted into this module.
		this.delegateTypeCache = new global::System.Collections.Hashtable();
		AppDomain currentDomain = AppDomain.CurrentDomain;
		// A fresh GUID names both the assembly and the module, so separate factories do not clash.
		string text = Guid.NewGuid().ToString();
		AssemblyName assemblyName = new AssemblyName(text);
		assemblyName.Version = new Version(1, 0, 0, 0);
		Type[] parameterTypes = new Type[]
		{
			typeof(AssemblyName),
			typeof(AssemblyBuilderAccess)
		};
		// The static AssemblyBuilder.DefineDynamicAssembly is tried first; where it is absent, the
		// AppDomain instance method with the same parameters is used. Passing currentDomain as the
		// target works for both, since a static invoke ignores the target.
		MethodInfo method = typeof(AssemblyBuilder).GetMethod("DefineDynamicAssembly", parameterTypes);
		if (method == null)
		{
			method = typeof(AppDomain).GetMethod("DefineDynamicAssembly", parameterTypes);
		}
		// Run access makes the assembly executable in memory only; it is never saved.
		AssemblyBuilder assemblyBuilder = (AssemblyBuilder)method.Invoke(currentDomain, new object[]
		{
			assemblyName,
			AssemblyBuilderAccess.Run
		});
		this.moduleBuilder = assemblyBuilder.DefineDynamicModule(text);
		global::System.Reflection.Module[] modules = this.moduleBuilder.Assembly.GetModules();
		// Exposed so callers can refer to the module that holds the emitted types.
		this.DynamicModule = modules[0];
	}

	internal Type GetDelegateType(DynamicCallSite callSite, DelegateSignature signature)
	{
		// The key is computed once and kept on the call site; later calls reuse it without reading
		// the signature again.
		if (callSite.SignatureKey == null)
		{
			callSite.SignatureKey = DynamicDelegateFactory.BuildSignatureKey(signature.ReturnType, signature.ParameterTypes);
		}
		Type type = (Type)this.delegateTypeCache[callSite.SignatureKey];
		if (type != null)
		{
			return type;
		}
		// On a cache miss the key also becomes the new type's name, and the result is cached.
		type = this.DefineDelegateType(callSite.SignatureKey, signature.ReturnType, signature.ParameterTypes);
		this.delegateTypeCache[callSite.SignatureKey] = type;
		return type;
	}

	internal object CreateDelegateFactory(DynamicMethod dynamicMethod, Type delegateType)
	{
		string text = Guid.NewGuid().ToString();
		// Each factory gets its own type named by a new GUID; its two private fields are named
		// from the first eight characters of that GUID.
		TypeBuilder typeBuilder = this.moduleBuilder.DefineType(text, TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass, typeof(object));
		FieldBuilder methodField = typeBuilder.DefineField(text.Substring(0, 4), typeof(DynamicMethod), FieldAttributes.Private);
		FieldBuilder typeField = typeBuilder.DefineField(text.Substring(4, 4), typeof(Type), FieldAttributes.Private);
		ConstructorBuilder constructorBuilder = typeBuilder.DefineConstructor(MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig, CallingConventions.Standard, new Type[]
		{
			typeof(DynamicMethod),
			typeof(Type)
		});
		// The emitted constructor calls object's constructor, then stores its first argument in
		// the method field and its second in the type field.
		ConstructorInfo constructor = typeof(object).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[0], null);
		ILGenerator ilgenerator = constructorBuilder.GetILGenerator();
		ilgenerator.Emit(OpCodes.Ldarg_0);
		ilgenerator.Emit(OpCodes.Call, constructor);
		ilgenerator.Emit(OpCodes.Ldarg_0);
		ilgenerator.Emit(OpCodes.Ldarg_1);
		ilgenerator.Emit(OpCodes.Stfld, methodField);
		ilgenerator.Emit(OpCodes.Ldarg_0);
		ilgenerator.Emit(OpCodes.Ldarg_2);
		ilgenerator.Emit(OpCodes.Stfld, typeField);
		ilgenerator.Emit(OpCodes.Ret);
		// FamANDAssem combined with Family equals Public. The method is named after the dynamic
		// method, takes one object and returns Delegate.
		ILGenerator ilgenerator2 = typeBuilder.DefineMethod(dynamicMethod.Name, MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig, typeof(Delegate), new Type[]
		{
			typeof(object)
		}).GetILGenerator();
		MethodInfo createDelegateMethod = typeof(DynamicMethod).GetMethod("CreateDelegate", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[]
		{
			typeof(Type),
			typeof(object)
		}, null);
		ilgenerator2.Emit(OpCodes.Ldarg_0);
		ilgenerator2.Emit(OpCodes.Ldfld, methodField);
		ilgenerator2.Emit(OpCodes.Ldarg_0);
		ilgenerator2.Emit(OpCodes.Ldfld, typeField);
		ilgenerator2.Emit(OpCodes.Ldarg_1);
		// Calls DynamicMethod.CreateDelegate(Type, object) with the stored method and type,
		// passing the argument as the delegate's target.
		ilgenerator2.Emit(OpCodes.Callvirt, createDelegateMethod);
		ilgenerator2.Emit(OpCodes.Ret);
		// The factory instance is returned typed as object and already holds dynamicMethod and
		// delegateType.
		return Activator.CreateInstance(typeBuilder.CreateType(), new object[]
		{
			dynamicMethod,
			delegateType
		});
	}

	private Type DefineDelegateType(string typeName, Type returnType, Type[] parameterTypes)
	{
		// A delegate type derives from MulticastDelegate and needs an (object, IntPtr) constructor
		// and an Invoke method.
		TypeBuilder typeBuilder = this.moduleBuilder.DefineType(typeName, TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass, typeof(global::System.MulticastDelegate));
		// CodeTypeMask has the same value as Runtime, so the runtime supplies both method bodies
		// and no IL is emitted.
		typeBuilder.DefineConstructor(MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig | MethodAttributes.RTSpecialName, CallingConventions.Standard, new Type[]
		{
			typeof(object),
			typeof(IntPtr)
		}).SetImplementationFlags(MethodImplAttributes.CodeTypeMask);
		typeBuilder.DefineMethod("Invoke", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, returnType, parameterTypes).SetImplementationFlags(MethodImplAttributes.CodeTypeMask);
		return typeBuilder.CreateType();
	}

	private static string BuildSignatureKey(Type returnType, Type[] parameterTypes)
	{
		// With no parameters the key is the return type's full name plus "@", or just "@" when the
		// return type is null.
		if (parameterTypes.Length == 0)
		{
			if (returnType != null)
			{
				return returnType.FullName + "@";
			}
			return "@";
		}
		else
		{
			global::System.Text.StringBuilder stringBuilder = new global::System.Text.StringBuilder();
			stringBuilder.Append(returnType.FullName);
			stringBuilder.Append("@");
			for (int i = 0; i < parameterTypes.Length; i++)
			{
				stringBuilder.Append(parameterTypes[i].FullName);
			}
			return stringBuilder.ToString();
		}
	}

	private ModuleBuilder moduleBuilder;

	private global::System.Collections.Hashtable delegateTypeCache;

	public global::System.Reflection.Module DynamicModule;
}
