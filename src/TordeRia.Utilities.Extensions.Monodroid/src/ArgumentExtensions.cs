namespace TordeRia
{
    /// <summary>
    /// The argument checks of Ensure in extension form, as the MAUI app's pages call them.
    /// </summary>
    public static class ArgumentExtensions
    {
        public static void ArgumentNotNull(this object argumentValue, string argumentName)
        {
            Ensure.ArgumentNotNull(argumentValue, argumentName);
        }
    }
}
