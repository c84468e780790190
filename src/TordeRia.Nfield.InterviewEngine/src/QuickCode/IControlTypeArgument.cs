/*
 * Argument that carries one ControlType value, None through Default.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IControlTypeArgument : IArgument
    {
        ControlType ControlType { get; }
    }
}
