/*
 * Puts the two Next overloads behind an interface; the CA1716 suppressions are needed because Next
 * is a keyword in Visual Basic, which the rule checks against.
 */
using System.Diagnostics.CodeAnalysis;

namespace System
{
    public interface IRandom
    {
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords",
            MessageId = "Next",
            Justification = "We're overriding the system method")]
        int Next();

        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords",
            MessageId = "Next",
            Justification = "We're overriding the system method")]
        int Next(int maxValue);
    }
}
