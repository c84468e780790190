/*
 * A named constraint with a string value, attached to lists, groups, categories and opens.
 */
namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public class Constraint
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
