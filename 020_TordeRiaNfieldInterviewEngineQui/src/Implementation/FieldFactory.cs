/*
 * Creates field descriptors from values already in memory, as opposed to
 * Field.ReadFromStreamReader, which reads them from a stream.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using TordeRia.DependencyInjection;

    [Binding(typeof(IFieldFactory), Behavior = BindingBehavior.AlwaysCreateNewInstance)]
    internal class FieldFactory : IFieldFactory
    {
        /// <summary>
        /// Copies the given values as they are; no range or consistency checks are made.
        /// </summary>
        public IField CreateField(int position, int length, int fraction, FieldOptions options)
        {
            return new Field
            {
                Position = position,
                Length = length,
                Fraction = fraction,
                Options = options
            };
        }
    }
}
