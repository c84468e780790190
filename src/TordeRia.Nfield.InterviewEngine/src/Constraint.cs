/*
 * A plain name and value pair attached to categories and category lists.
 */
using JetBrains.Annotations;

namespace TordeRia.Nfield.InterviewEngine
{
    [PublicAPI]
    public class Constraint
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }    
}
