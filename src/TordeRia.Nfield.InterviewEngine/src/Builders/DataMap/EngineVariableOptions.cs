/*
 * Bit flag constants, each a distinct power of two, so they combine with OR; NoText | IsDummy
 * gives 9.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders.DataMap
{
    internal static class EngineVariableOptions
    {
        public const uint NoText = 1;
        public const uint NotUsed = 2;
        public const uint FilterAlwaysFalse = 4;
        public const uint IsDummy = 8;
        public const uint Version2 = 16;
    }
}
