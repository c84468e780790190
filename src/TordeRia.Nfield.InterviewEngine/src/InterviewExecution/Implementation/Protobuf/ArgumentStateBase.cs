/*
 * Gives protobuf-net a serializable form for query arguments. ArgumentSurrogate turns an IArgument
 * into one of three state classes derived from ArgumentStateBase. On reading, it hands that state
 * object back as the argument itself. The ProtoInclude tags let the base-typed Argument member
 * record which subclass was written.
 */
using System;
using System.IO;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.Protobuf
{
	using System.Security.Permissions;
	using global::ProtoBuf;

	/// <summary>
	/// Each ProtoInclude number identifies one subclass on the wire. Changing or reusing a number
	/// would make stored data read back as a different type.
	/// </summary>
	[ProtoContract]
	[ProtoInclude(1000, typeof(IntegerArgumentState))]
	[ProtoInclude(1001, typeof(ExpressionArgumentState))]
	[ProtoInclude(1002, typeof(VariableReferenceArgumentState))]
	internal abstract class ArgumentStateBase : IArgument
	{
		public abstract ArgumentType ArgumentType { get; }

		/// <summary>
		/// State objects are rebuilt only by protobuf-net, so this stream-based loader always
		/// throws.
		/// </summary>
		public void LoadFrom(StructuredDocuments.IDocumentElement<IBlock> loadingParent, Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
		{
			throw new LoadOverloadsNotSupportedException();
		}

		[Serializable]
		protected class LoadOverloadsNotSupportedException : NotSupportedException
		{
			public LoadOverloadsNotSupportedException()
				: base("Load*() overloads are not supported for state implementations of arguments")
			{
			}

			public LoadOverloadsNotSupportedException(string message)
				: base(message)
			{
			}

			public LoadOverloadsNotSupportedException(string message, Exception innerException)
				: base(message, innerException)
			{
			}
		}
	}

	[ProtoContract]
	internal class ArgumentSurrogate
	{
		[ProtoMember(1)]
		public ArgumentStateBase Argument { get; set; }

		[ProtoConverter]
		public static ArgumentSurrogate To(IArgument argument)
		{
			if (argument == null)
			{
				return null;
			}

			var surrogate = new ArgumentSurrogate();

			// Only Integer, Expression and Variable arguments are converted. String, Reference,
			// Code and any other type throw NotSupportedException naming the argument's runtime
			// class.
			switch (argument.ArgumentType)
			{
				case ArgumentType.Integer:
					{
						var originalArgument = (IIntegerArgument)argument;
						surrogate.Argument = new IntegerArgumentState(originalArgument);
						break;
					}
				case ArgumentType.Expression:
					{
						var originalArgument = (IExpressionArgument)argument;
						surrogate.Argument = new ExpressionArgumentState(originalArgument);
						break;
					}
				case ArgumentType.Variable:
					{
						var originalArgument = (IVariableReferenceArgument)argument;
						surrogate.Argument = new VariableReferenceArgumentState(originalArgument);
						break;
					}
				case ArgumentType.String:
				case ArgumentType.Reference:
				case ArgumentType.Code:
				default:
					throw new NotSupportedException("No serializer defined for type: " + argument.GetType().Name);
			}

			return surrogate;
		}

		[ProtoConverter]
		public static IArgument From(ArgumentSurrogate argumentSurrogate)
		{
			// A null surrogate yields null; otherwise the stored state object is returned directly
			// as the argument.
			return argumentSurrogate?.Argument;
		}
	}
}
