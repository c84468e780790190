/*
 * String keys for para data properties; each value matches its constant's name.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    public static class EngineParaDataTypes
    {
        public const string StratificationRejectionReason = "StratificationRejectionReason";
    }
}
