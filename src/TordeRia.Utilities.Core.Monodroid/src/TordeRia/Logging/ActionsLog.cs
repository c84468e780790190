namespace TordeRia.Logging
{
    public static class ActionsLog
    {
        /// <summary>
        /// The numeric levels of IActionsLog: lower is more severe.
        /// </summary>
        public static class LogLevel
        {
            public const int Fatal = 1;
            public const int Error = 2;
            public const int Warn = 3;
            public const int Info = 4;
            public const int Debug = 98;
            public const int Verbose = 99;
        }
    }
}
