/*
 * Reads one variable definition: a Unicode name, a 16-bit settings word and a 32-bit length.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using TordeRia.Nfield.InterviewEngine.QuickCode;
	using TordeRia.Nfield.InterviewEngine.DependencyInjection;
	using TordeRia.Nfield.InterviewEngine.Extensions;
	using TordeRia.Nfield.InterviewEngine.Helpers;

	[Binding(typeof(IVariableFactory), Behavior = BindingBehavior.Singleton)]
	internal class VariableFactory : IVariableFactory
	{
		public IVariableDefinition ReadFromStream(System.IO.Stream streamReader)
		{
			Ensure.ArgumentNotNull(streamReader, "streamReader");

			string variableName = streamReader.ReadUnicodeString();

			ushort variableSettings = (ushort)streamReader.ReadInt16();
			// Any bit in the top nibble marks the variable predefined. Because 0x2000 lies in that
			// nibble, every sample-data variable also counts as predefined.
			bool isPredefined = !((variableSettings & 0xF000) == 0);
			bool isSampleData = !((variableSettings & 0x2000) == 0);
			int variableType = variableSettings & 0xFF;

			// Type codes above 2 are array forms of the code minus 2. Example: settings 0x0004
			// give type 2 as an array, and 0x0001 gives type 1 as a non-array.
			bool isArray = variableType > 2;

			if (isArray)
			{
				variableType -= 2;
			}
			// The length is always read, which keeps the stream position right, but it is kept
			// only for arrays.
			int arrayLength = streamReader.ReadInt32();

			var definition = new VariableDefinition
			{
				ArrayLength = isArray ? arrayLength : 0,
				IsPredefined = isPredefined,
				IsSampleData = isSampleData,
				Name = variableName,
				VariableType = (VariableType)variableType
			};

			return definition;
		}
	}
}
