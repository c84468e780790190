// Stands in for the questionnaire compiler's command line: writes the sample questionnaire's
// QuickCode to the path given (default sample.qck).
using System;

namespace QuickCodeWriter
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var path = args.Length > 0 ? args[0] : "sample.qck";
            QuickCodeFileWriter.WriteFile(SampleQuestionnaire.Create(), path);
            Console.WriteLine("Wrote " + path);
            return 0;
        }
    }
}
