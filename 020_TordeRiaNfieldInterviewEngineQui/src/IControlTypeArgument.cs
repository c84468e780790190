/*
 * An argument that carries one ControlType value.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IControlTypeArgument : IArgument
    {

        ControlType ControlType { get; }
     }
}
