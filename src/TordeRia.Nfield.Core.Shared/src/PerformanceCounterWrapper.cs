namespace TordeRia.Nfield
{
    public partial class PerformanceCounterWrapper : IPerformanceCounterWrapper
    {
    }
}
