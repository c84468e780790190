using System.CodeDom.Compiler;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Restricts the possible answers to a question (e.g. must use numeric characters, first letter must be upper case, is required, maximum value allowed)...
    /// </summary>
    public class Constraint
    {
        /// <summary>
        /// Name of the constraint
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Value of the constraint (parametrizes the constraint, e.g. for MaximumValue it's the maximum permitted value)
        /// </summary>
        public string Value { get; set; }
    }
}
