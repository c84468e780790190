namespace TordeRia
{
    /// <summary>
    /// The argument checks of Ensure in call form on the argument itself, as the cmdlets write them.
    /// </summary>
    public static class EnsureExtensions
    {
        public static void ArgumentNotNull(this object argument, string argumentName)
        {
            Ensure.ArgumentNotNull(argument, argumentName);
        }
    }
}
