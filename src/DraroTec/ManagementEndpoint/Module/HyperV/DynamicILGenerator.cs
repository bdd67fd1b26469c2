/*
 * Turns a serialized method description (a DynamicScope) into a runnable DynamicMethod.
 * GetCallableMethod takes the signature either from a known MethodBase or from type references in
 * the scope. It then builds the local-variable signature and has the scope's CodeWriter write the
 * IL body. When there are exception clauses, it encodes them as a method-data section in the
 * ECMA-335 layout. The signature fields stay null until GetCallableMethod runs, so ReturnType and
 * ParameterTypes only have values after that call.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    internal sealed class DynamicILGenerator
    {
        /// <summary>
        /// Used only when the method has no owner type, so that the DynamicMethod is tied to this
        /// module.
        /// </summary>
        private System.Reflection.Module module;
        /// <summary>
        /// When set, it supplies the name, declaring type and signature, and the scope's type
        /// references are ignored.
        /// </summary>
        private MethodBase methodBase;
        private Type contextType;
        /// <summary>
        /// Left null for constructors and for a void or unresolved return type.
        /// </summary>
        private Type returnType;
        private Type[] parameterTypes;

        public Type ReturnType
        {
            get { return returnType; }
        }

        public Type[] ParameterTypes
        {
            get { return parameterTypes; }
        }

        public DynamicILGenerator(System.Reflection.Module m, MethodBase context)
        {
            module = m;
            methodBase = context;
        }

        /// <summary>
        /// The scope should carry IL, locals, clauses and MaxStackSize that match the signature
        /// built here, because DynamicILInfo takes them as given.
        /// </summary>
        internal DynamicMethod GetCallableMethod(DynamicScope scope)
        {
            if (methodBase is not null)
            {
                scope.Name = methodBase.Name;
                scope.HasMethodBase = true;
                contextType = methodBase.DeclaringType;
                MethodInfo methodInfo = methodBase as MethodInfo;
                // A constructor is a MethodBase but not a MethodInfo, so in that case returnType
                // keeps its earlier value.
                if (methodInfo is not null)
                    returnType = methodInfo.ReturnType;

                ParameterInfo[] parameterInfos = methodBase.GetParameters();
                parameterTypes = new Type[parameterInfos.Length];

                for (int i = 0; i < parameterInfos.Length; i++)
                    parameterTypes[i] = parameterInfos[i].ParameterType;
            }
            else
            {
                // These resolve with a null scope, while locals below resolve with the scope
                // itself.
                contextType = TypeReferenceResolver.Resolve(scope.OwnerTypeReference, null);
                returnType = TypeReferenceResolver.Resolve(scope.ReturnTypeReference, null);
                parameterTypes = TypeReferenceResolver.ResolveAll(scope.ParameterTypeReferences, null);
            }

            Type[] parameters = null;
            if (scope.IsStatic)
            {
                parameters = parameterTypes;
            }
            else
            {
                // Instance methods get the owner type as an explicit first argument. For example,
                // an instance method with (int, string) becomes (contextType, int, string), an
                // array of length 3.
                parameters = new Type[parameterTypes.Length + 1];
                parameters[0] = contextType;

                if (parameterTypes.Length != 0)
                {
                    Array.Copy(parameterTypes, 0, parameters, 1, parameterTypes.Length);
                }
            }

            DynamicMethod dynamicMethod = CreateDynamicMethod(scope.Name, returnType, parameters, contextType);
            dynamicMethod.InitLocals = scope.InitLocals;

            DynamicILInfo info = dynamicMethod.GetDynamicILInfo();
            SignatureHelper local = SignatureHelper.GetLocalVarSigHelper();
            Type localType;
            // Each local is added in declaration order, so the IL's ldloc/stloc indexes refer to
            // positions in this signature.
            for (int i = 0; i < scope.Locals.Length; i++)
            {
                localType = TypeReferenceResolver.Resolve(scope.Locals[i], scope);
                local.AddArgument(localType);
            }
            byte[] sigBytes = local.GetSignature();
            info.SetLocalSignature(sigBytes);
            MemoryStream ms = new MemoryStream();
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                scope.CodeWriter.WriteCode(scope, bw, info);
                if (scope.ExceptionClauses.Length != 0)
                {
                    // Together with the next line, this rounds the position up to a multiple of
                    // four: 13 becomes 16 and then stays 16, while 16 becomes 19 and then goes
                    // back to 16.
                    ms.Position += 3;
                    ms.Position &= (~3);
                    byte[] res = EmitExceptionSection(info, scope.ExceptionClauses, scope.UseFatExceptionHeader);
                    info.SetExceptions(res);
                }

                byte[] code = ms.ToArray();

                info.SetCode(code, scope.MaxStackSize);
            }

            return dynamicMethod;
        }

        /// <summary>
        /// Builds the section header and then one record per clause. The size counts the 4-byte
        /// header plus the clauses.
        /// </summary>
        private static byte[] EmitExceptionSection(DynamicILInfo ilInfo, ExceptionClause[] clauses, bool useFatHeader)
        {
            MemoryStream ms = new MemoryStream();
            byte[] section;
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                // A small header stores the size in one byte. 20 clauses give 20*12+4 = 244, while
                // 21 would give 256, which does not fit.
                if (clauses.Length < 21 && !useFatHeader)
                {
                    writer.Write((byte)1);
                    writer.Write((byte)(clauses.Length * 12 + 4));
                    writer.Write(new byte[2]);

                    foreach (ExceptionClause clause in clauses)
                    {
                        WriteSmallClause(ilInfo, writer, clause);
                    }
                }
                else
                {
                    // 65 is 0x41, the EH-table flag 0x01 combined with the fat-format flag 0x40.
                    // The size then follows as a 3-byte little-endian value; for 2 clauses it is
                    // 2*24+4 = 52.
                    writer.Write((byte)65);
                    int size = clauses.Length * 24 + 4;
                    writer.Write((byte)(size & 0xFF));
                    writer.Write((byte)((size >> 8) & 0xFF));
                    writer.Write((byte)((size >> 16) & 0xFF));

                    foreach (ExceptionClause clause in clauses)
                    {
                        WriteFatClause(ilInfo, writer, clause);
                    }
                }

                section = ms.ToArray();
            }

            return section;
        }

        /// <summary>
        /// Writes a 12-byte record: 2-byte flags, 2-byte try offset, 1-byte try length, 2-byte
        /// handler offset, 1-byte handler length, and a 4-byte tail. This holds offsets up to 65535
        /// and lengths up to 255.
        /// </summary>
        private static void WriteSmallClause(DynamicILInfo ilInfo, BinaryWriter writer, ExceptionClause clause)
        {
            writer.Write((ushort)clause.Kind);
            writer.Write((ushort)clause.TryOffset);
            writer.Write((byte)clause.TryLength);
            writer.Write((ushort)clause.HandlerOffset);
            writer.Write((byte)clause.HandlerLength);
            WriteClassTokenOrFilterOffset(ilInfo, writer, clause);
        }

        /// <summary>
        /// Writes a 24-byte record made of five 4-byte fields and a 4-byte tail.
        /// </summary>
        private static void WriteFatClause(DynamicILInfo ilInfo, BinaryWriter writer, ExceptionClause clause)
        {
            writer.Write((uint)clause.Kind);
            writer.Write((uint)clause.TryOffset);
            writer.Write((uint)clause.TryLength);
            writer.Write((uint)clause.HandlerOffset);
            writer.Write((uint)clause.HandlerLength);
            WriteClassTokenOrFilterOffset(ilInfo, writer, clause);
        }

        private static void WriteClassTokenOrFilterOffset(DynamicILInfo ilInfo, BinaryWriter writer, ExceptionClause clause)
        {
            ExceptionClauseKind kind = clause.Kind;
            if (kind == ExceptionClauseKind.Clause)
            {
                // The catch type is given a token in this DynamicILInfo's own token table, so the
                // clause refers to that type.
                uint token = (uint)ilInfo.GetTokenFor(TypeReferenceResolver.Resolve(clause.CatchTypeReference, null).TypeHandle);
                writer.Write(token);
                return;
            }

            if (kind == ExceptionClauseKind.Filter)
            {
                writer.Write((uint)clause.FilterOffset);
                return;
            }

            // Writes the int 0 as four bytes, which keeps finally and fault records the same size
            // as the others.
            writer.Write(0);
        }

        private DynamicMethod CreateDynamicMethod(string methodName, Type returnType, Type[] parameterTypes, Type contextType)
        {
            // With no owner type, the method is attached to the module and skips visibility
            // checks. Otherwise it is a public static method owned by contextType with visibility
            // checks kept.
            if (contextType is null)
            {
                return new DynamicMethod(
                       methodName,
                       returnType,
                       parameterTypes,
                       module,
                       true);
            }

            return new DynamicMethod(
                   methodName,
                   MethodAttributes.Public | MethodAttributes.Static,
                   CallingConventions.Standard,
                   returnType,
                   parameterTypes,
                   contextType,
                   false);
        }
    }
}
