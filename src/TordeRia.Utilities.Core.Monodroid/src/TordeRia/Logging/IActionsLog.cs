namespace TordeRia.Logging
{
    /// <summary>
    /// A line log with numeric levels (see ActionsLog.LogLevel).
    /// </summary>
    public interface IActionsLog
    {
        void Write(int level, string formatValue, params object[] args);
    }
}
