using System;
#if !Microsoft_CodeAnalysis_EMBEDDED
using System.Runtime.CompilerServices;
#endif

namespace Microsoft.CodeAnalysis
{
#if !Microsoft_CodeAnalysis_EMBEDDED

    internal sealed class EmbeddedAttribute : Attribute
    {
    }
#endif
}
