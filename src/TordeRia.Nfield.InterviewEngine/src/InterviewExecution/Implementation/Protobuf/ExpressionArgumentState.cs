/*
 * Serializable state for an expression argument, holding the expression's sequence of nested
 * arguments under member 1.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.Protobuf
{
	using global::ProtoBuf;
	using Nfield.InterviewEngine.Helpers;

	[ProtoContract]
	internal class ExpressionArgumentState : ArgumentStateBase, IExpressionArgument
	{
		public ExpressionArgumentState()
		{
		}

		public ExpressionArgumentState(IExpressionArgument source)
		{
			Ensure.ArgumentNotNull(source, "source");

			// Keeps the source's sequence reference; no elements are copied here.
			Expression = source.Expression;
		}

		[ProtoMember(1)]
		public IEnumerable<IArgument> Expression { get; set; }

		public override ArgumentType ArgumentType
		{
			get
			{
				return ArgumentType.Expression;
			}
		}

	}
}
