/*
 * Creates a category group builder on a screen with a given category order.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface ICategoryGroupBuilderFactory
    {
        ICategoryGroupBuilder CreateGroup(IScreenBuilder screenBuilder, Order categoryOrder);
    }
}
