/*
 * Builds a DynamicMethod from a DynamicMethodBody. Create takes the name and types from the source
 * method when there is one, or else resolves them from the body. For instance bodies it puts the
 * owner type first among the arguments, then sets the local signature and hands the body, a stream
 * writer and the IL info to the body's writer. When clauses exist it adds an exception section,
 * then sets the code with the body's maximum stack. BuildExceptionSection writes clauses in either
 * the small or the fat CLI layout.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;

internal sealed class DynamicMethodFactory
{
	private Module module;

	private MethodBase sourceMethod;

	private Type ownerType;

	private Type returnType;

	private Type[] parameterTypes;

	public Type ReturnType
	{
		get
		{
			return returnType;
		}
	}

	public Type[] ParameterTypes
	{
		get
		{
			return parameterTypes;
		}
	}

	public DynamicMethodFactory(Module module, MethodBase sourceMethod)
	{
		this.module = module;
		this.sourceMethod = sourceMethod;
	}

	internal DynamicMethod Create(DynamicMethodBody body)
	{
		if (sourceMethod != null)
		{
			// A source method supplies name, declaring type and parameter types. Only a MethodInfo
			// supplies returnType, so a constructor leaves it at its prior value, which is null on
			// first use.
			body.plobt = sourceMethod.Name;
			body.hasSourceMethod = true;
			ownerType = sourceMethod.DeclaringType;
			MethodInfo methodInfo = sourceMethod as MethodInfo;
			if (methodInfo != null)
			{
				returnType = methodInfo.ReturnType;
			}

			ParameterInfo[] parameters = sourceMethod.GetParameters();
			parameterTypes = new Type[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				parameterTypes[i] = parameters[i].ParameterType;
			}
		}
		else
		{
			ownerType = jwewe.odeoz(body.epkzx, null);
			returnType = jwewe.odeoz(body.epkzv, null);
			parameterTypes = jwewe.odepb(body.epkzu, null);
		}

		Type[] argumentTypes;
		// Static bodies use the parameters as they are. Otherwise the owner type becomes argument
		// 0, so parameters (int, string) on owner T give (T, int, string).
		if (body.IsStatic)
		{
			argumentTypes = parameterTypes;
		}
		else
		{
			argumentTypes = new Type[parameterTypes.Length + 1];
			argumentTypes[0] = ownerType;
			if (parameterTypes.Length != 0)
			{
				Array.Copy(parameterTypes, 0, argumentTypes, 1, parameterTypes.Length);
			}
		}

		DynamicMethod dynamicMethod = CreateDynamicMethod(body.plobt, returnType, argumentTypes, ownerType);
		dynamicMethod.InitLocals = body.InitLocals;
		DynamicILInfo dynamicILInfo = dynamicMethod.GetDynamicILInfo();
		SignatureHelper signatureHelper = SignatureHelper.GetLocalVarSigHelper();
		// Locals are resolved against the body and added in order, so a local's index in the code
		// matches its place in this signature.
		for (int i = 0; i < body.locals.Length; i++)
		{
			Type localType = jwewe.odeoz(body.locals[i], body);
			signatureHelper.AddArgument(localType);
		}

		byte[] signature = signatureHelper.GetSignature();
		dynamicILInfo.SetLocalSignature(signature);
		MemoryStream memoryStream = new MemoryStream();
		BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
		try
		{
			body.bodyWriter.odeok(body, binaryWriter, dynamicILInfo);
			if (body.exceptionClauses.Length != 0)
			{
				// Adding 3 and then masking with -4 rounds the position up to a multiple of 4, so
				// 13 becomes 16 and 12 stays 12.
				memoryStream.Position += 3L;
				memoryStream.Position &= -4L;
				byte[] exceptionHandlers = BuildExceptionSection(dynamicILInfo, body.exceptionClauses, body.UseFatExceptionHeader);
				dynamicILInfo.SetExceptions(exceptionHandlers);
			}

			byte[] code = memoryStream.ToArray();
			dynamicILInfo.SetCode(code, body.maxStack);
		}
		finally
		{
			if (binaryWriter != null)
			{
				binaryWriter.Dispose();
			}
		}

		return dynamicMethod;
	}

	private static byte[] BuildExceptionSection(DynamicILInfo dynamicILInfo, jwevz[] clauses, bool useFatFormat)
	{
		MemoryStream memoryStream = new MemoryStream();
		BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
		byte[] result;
		try
		{
			// The small layout is used for 20 or fewer clauses when fat is not forced. It writes
			// flag byte 1, then the size clauses*12+4 in one byte, then two zero bytes. Three
			// clauses give 40, and twenty give 244, which still fits in a byte.
			if (clauses.Length < 21 && !useFatFormat)
			{
				binaryWriter.Write((byte)1);
				binaryWriter.Write((byte)(clauses.Length * 12 + 4));
				binaryWriter.Write(new byte[2]);
				foreach (jwevz clause in clauses)
				{
					WriteSmallClause(dynamicILInfo, binaryWriter, clause);
				}
			}
			else
			{
				// Flag 65 (0x41) marks the fat layout, and the size clauses*24+4 is written as
				// three little-endian bytes. Thirty clauses give 724, written as 0xD4, 0x02, 0x00.
				binaryWriter.Write((byte)65);
				int size = clauses.Length * 24 + 4;
				binaryWriter.Write((byte)(size & 255));
				binaryWriter.Write((byte)(size >> 8 & 255));
				binaryWriter.Write((byte)(size >> 16 & 255));
				foreach (jwevz clause in clauses)
				{
					WriteFatClause(dynamicILInfo, binaryWriter, clause);
				}
			}

			result = memoryStream.ToArray();
		}
		finally
		{
			if (binaryWriter != null)
			{
				binaryWriter.Dispose();
			}
		}

		return result;
	}

	private static void WriteSmallClause(DynamicILInfo dynamicILInfo, BinaryWriter writer, jwevz clause)
	{
		// The fields take 2, 2, 1, 2 and 1 bytes, and the final call adds 4 more, which makes the
		// 12 bytes per clause counted in the header.
		writer.Write((ushort)clause.epkyu);
		writer.Write((ushort)clause.epkyv);
		writer.Write((byte)clause.epkyw);
		writer.Write((ushort)clause.epkyx);
		writer.Write((byte)clause.epkyy);
		WriteClassTokenOrFilterOffset(dynamicILInfo, writer, clause);
	}

	private static void WriteFatClause(DynamicILInfo dynamicILInfo, BinaryWriter writer, jwevz clause)
	{
		// Five uint fields plus the final 4 bytes make the 24 bytes per clause counted in the fat
		// header.
		writer.Write((uint)clause.epkyu);
		writer.Write((uint)clause.epkyv);
		writer.Write((uint)clause.epkyw);
		writer.Write((uint)clause.epkyx);
		writer.Write((uint)clause.epkyy);
		WriteClassTokenOrFilterOffset(dynamicILInfo, writer, clause);
	}

	private static void WriteClassTokenOrFilterOffset(DynamicILInfo dynamicILInfo, BinaryWriter writer, jwevz clause)
	{
		// Kind 0 writes a type token that dynamicILInfo gives for the resolved catch type. A kind
		// equal to jwevn.epkyv writes epkza, and any other kind writes a four-byte zero.
		jwevn kind = clause.epkyu;
		if (kind != 0)
		{
			if (kind == jwevn.epkyv)
			{
				writer.Write((uint)clause.epkza);
				return;
			}

			writer.Write(0);
			return;
		}

		uint token = (uint)dynamicILInfo.GetTokenFor(jwewe.odeoz(clause.epkyz, null).TypeHandle);
		writer.Write(token);
	}

	private DynamicMethod CreateDynamicMethod(string name, Type returnType, Type[] argumentTypes, Type owner)
	{
		// Without an owner the method is tied to the module with visibility checks skipped. With
		// an owner it is public static, tied to that type, with the checks kept.
		if (owner == null)
		{
			return new DynamicMethod(name, returnType, argumentTypes, module, true);
		}

		return new DynamicMethod(name, MethodAttributes.Public | MethodAttributes.Static, CallingConventions.Standard, returnType, argumentTypes, owner, false);
	}
}
