namespace TordeRia.Utilities.Extensions
{
    /// <summary>
    /// Files of the program import this namespace; the extension methods they call are declared
    /// in namespace TordeRia of this assembly.
    /// </summary>
    internal static class Extensions
    {
    }
}
