/*
 * Serializable state for a variable reference argument. The copy constructor takes only the
 * source's Index, and ArgumentType reports Variable so ArgumentSurrogate can pick this class.
 */
using System;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.Protobuf
{
	using global::ProtoBuf;

	[ProtoContract]
	internal class VariableReferenceArgumentState : ArgumentStateBase, IVariableReferenceArgument
	{

		public VariableReferenceArgumentState()
		{
		}
	
		public VariableReferenceArgumentState(IVariableReferenceArgument argument)
		{
			Index = argument.Index;
		}

		public override ArgumentType ArgumentType
		{
			get
			{
				return ArgumentType.Variable;
			}
		}

		[ProtoMember(1)]
		public int Index { get; set; }
	}
}
