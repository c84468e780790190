/*
 * Declares a range test over integer values. The optional id-to-code mapping may be left null and
 * returns a nullable code.
 */
using System;
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    public interface IRangeEvaluatorResult
    {
        bool IsInRange(IEnumerable<int> values, Func<String, int?> idToCode = null);
    }
}
