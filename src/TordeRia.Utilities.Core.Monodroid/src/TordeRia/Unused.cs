namespace TordeRia
{
    /// <summary>
    /// Marks values that a member receives on purpose and does not use.
    /// </summary>
    public static class Unused
    {
        public static void Parameter(object parameter)
        {
        }

        public static void Parameters(params object[] parameters)
        {
        }
    }
}
