/*
 * Item option flags stored in a long, so values from AutoAnswer (2^31) upward fit, which an
 * int-backed enum could not hold. Each named flag is a single bit and flags combine with |, so
 * SaveAnswer | Ask gives 1 + 32 = 33, and a flag is tested with & or HasFlag.
 */
using System;
using System.Diagnostics.CodeAnalysis;
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    [Flags]
    public enum QuestionnaireItemOptions : long
    {
        // None of the flags are set
        None = 0,
        /// <summary>
        /// Values double from here, so bit n has value 2^n; for example, Ask is bit 5, which is 32.
        /// </summary>
        SaveAnswer = 1,
        NoAnswerAllowed = 2,
        RandomizeOrder = 4,
        HasPicture = 8,
        MultipleAnswer = 16,
        Ask = 32,
        OpenCode = 64,
        ContainsMinimum = 128,
        ContainsMaximum = 256,
        NoClearScreen = 512,
        NoHide = 1024,
        InvertOrder = 2048,
        RotateOrder = 4096,
        [SuppressMessage( "Microsoft.Naming", "CA1700:DoNotNameEnumValuesReserved" )]
        Play = 8192,
        NoControl = 16384,
        NotMultiple = 32768,
        StoreAsBitmap = 65536,
        ContainsRepeat = 131072,
        ContainsControl = 262144,
        RepetitionField = 524288,
        ContainsIf = 1048576,
        [SuppressMessage( "Microsoft.Naming", "CA1706:ShortAcronymsShouldBeUppercase" )]
        [SuppressMessage( "Microsoft.Naming", "CA1700:DoNotNameEnumValuesReserved" )]
        [SuppressMessage( "Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Fm" )]
        FmOk = 2097152,
        [SuppressMessage( "Microsoft.Naming", "CA1700:DoNotNameEnumValuesReserved" )]
        [SuppressMessage( "Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Def" )]
        QDefTxt = 4194304,
        StartGroup = 8388608,
        UseColumnsForCodes = 16777216,
        /// <summary>
        /// Uses the same bit as UseColumnsForCodes (2^24), so setting either one sets both, a
        /// HasFlag test for one is also true for the other, and ToString may print either name.
        /// </summary>
        CollapseHiddenRowsInForm = 16777216,
        [SuppressMessage( "Microsoft.Naming", "CA1700:DoNotNameEnumValuesReserved" )]
        AllOk = 33554432,
        [SuppressMessage( "Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "ORan" )]
        ORan = 67108864,
        [SuppressMessage( "Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly" )]
        [SuppressMessage( "Microsoft.Naming", "CA1700:DoNotNameEnumValuesReserved" )]
        Ord = 134217728,
        RecordAnswer = 268435456,
        NewColumn = 536870912,
        CentreCodes = 1073741824,
        /// <summary>
        /// 2147483648 is 2^31, one past int.MaxValue, and this flag and every later one lie outside
        /// the int range.
        /// </summary>
        AutoAnswer = 2147483648,
        StopRandom = 4294967296,
        StopAutoColumns = 8589934592,
        DisplayInOrder = 17179869184,
        Table = 34359738368,
        But = 68719476736,
        UseButtonsUsed = 137438953472,
        StopSort = 274877906944,
        SortOrder = 549755813888,
        HasProperties = 1099511627776,
        HasId = 2199023255552,
        /// <summary>
        /// The highest flag, 2^42, which is 4398046511104.
        /// </summary>
        HasAnswerWidth = 4398046511104,
    }

}
