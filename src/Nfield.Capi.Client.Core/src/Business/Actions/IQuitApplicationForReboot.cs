namespace Nfield.Capi.Client.Core.Business.Actions
{
    /// <summary>
    /// Quits the application so that it starts anew.
    /// </summary>
    public interface IQuitApplicationForReboot : IAction
    {
    }
}
