/*
 * Declares a single Bootstrap step for types that need setting up.
 */
namespace TordeRia.Nfield.InterviewEngine.Helpers
{
    internal interface IRequireBootstrap
    {
        void Bootstrap();
    }
}
