/*
 * Lists how a type binding is resolved: a new instance each time, one shared instance, or not
 * bound.
 */
namespace TordeRia.Nfield.InterviewEngine.DependencyInjection
{
    public enum BindingBehavior
    {
        Transient,
        Singleton,
        DoNotBind,
    }
}
