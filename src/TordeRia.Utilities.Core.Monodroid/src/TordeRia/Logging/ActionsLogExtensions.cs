/*
 * Extension methods give any IActionsLog level-named calls that take a format string and
 * arguments. Info, Warn and Error check all three arguments with Ensure.ArgumentNotNull, then
 * forward them to Write with the matching ActionsLog.LogLevel. Verbose and Debug pass theirs only
 * to Unused.Parameters and call no Write.
 */
namespace TordeRia.Logging
{
    public static class ActionsLogExtensions
    {
        public static void Verbose(this IActionsLog actionsLog, string formatValue, params object[] args)
        {
            Unused.Parameters(actionsLog, formatValue, args);
        }

        public static void Debug(this IActionsLog actionsLog, string formatValue, params object[] args)
        {
            Unused.Parameters(actionsLog, formatValue, args);
        }

        public static void Info(this IActionsLog actionsLog, string formatValue, params object[] args)
        {
            ///<summary>
            /// Info level output. 
            ///</summary>
            Ensure.ArgumentNotNull(actionsLog, "actionsLog");
            Ensure.ArgumentNotNull(formatValue, "formatValue");
            // With no extra arguments, params makes args an empty array, which passes this check;
            // only an explicitly passed null array arrives here as null.
            Ensure.ArgumentNotNull(args, "args");
            // Write is reached only after all three checks have run.
            actionsLog.Write(ActionsLog.LogLevel.Info, formatValue, args);
        }

        public static void Warn(this IActionsLog actionsLog, string formatValue, params object[] args)
        {
            ///<summary>
            /// Warning level logging only.
            ///</summary>
            Ensure.ArgumentNotNull(actionsLog, "actionsLog");
            Ensure.ArgumentNotNull(formatValue, "formatValue");
            Ensure.ArgumentNotNull(args, "args");
            actionsLog.Write(ActionsLog.LogLevel.Warn, formatValue, args);
        }
        public static void Error(this IActionsLog actionsLog, string formatValue, params object[] args)
        {
            ///<summary>
            /// Error level logging only.
            ///</summary>
            Ensure.ArgumentNotNull(actionsLog, "actionsLog");
            Ensure.ArgumentNotNull(formatValue, "formatValue");
            Ensure.ArgumentNotNull(args, "args");
            // The checks match Info's; only the level given to Write differs.
            actionsLog.Write(ActionsLog.LogLevel.Error, formatValue, args);
        }
    }
}
