/*
 * Creates Field instances from the values it is given. The class has no fields, so the singleton
 * binding shares one instance across all callers without shared state.
 */
using TordeRia.Nfield.InterviewEngine.DependencyInjection;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [Binding(typeof(IFieldFactory), Behavior = BindingBehavior.Singleton)]
    internal class FieldFactory : IFieldFactory
    {
        public IField CreateField(int position, int length, int fraction, FieldOptions options)
        {
            return new Field()
            {
                Position = position,
                Length = length,
                Fraction = fraction,
                Options = options
            };
        }
    }
}
