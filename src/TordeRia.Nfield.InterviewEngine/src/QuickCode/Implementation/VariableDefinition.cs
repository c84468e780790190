/*
 * Data for one variable-table entry. ArrayLength is 0 for a non-array variable, which is how
 * VariableFactory fills it and how VariableReferenceArgument tests it.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using TordeRia.Nfield.InterviewEngine.QuickCode;

	internal class VariableDefinition : IVariableDefinition
	{
		public string Name { get; internal set; }
		public VariableType VariableType { get; internal set; }
		public bool IsPredefined { get; internal set; }
		public bool IsSampleData { get; internal set; }
		public int ArrayLength { get; internal set; }
	}
}
