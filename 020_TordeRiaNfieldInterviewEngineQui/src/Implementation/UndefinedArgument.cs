/*
 * Placeholder for the Undefined argument tag. LoadFrom reads nothing from the stream.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using TordeRia.Nfield.InterviewEngine.QuickCode;
	using TordeRia.Nfield.StructuredDocuments;

	[ArgumentDefinition(ArgumentType.Undefined)]
	internal class UndefinedArgument : IArgument
	{
		public ArgumentType ArgumentType
		{
			get
			{
				return ArgumentType.Undefined;
			}
		}

		public void LoadFrom(IDocumentElement<IBlock> documentElement, System.IO.IStreamReader reader)
		{
			Unused.Parameter(reader);
		}
	}
}
