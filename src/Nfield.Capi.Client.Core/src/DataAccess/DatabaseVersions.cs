/*
 * Lists the local database version numbers as internal int constants, one per release step, with
 * Current equal to the last one. The values rise strictly in declaration order but leave gaps, so
 * they are ordered labels, not a count of steps.
 */
namespace Nfield.Capi.Client.Core.DataAccess
{
    /// <summary>
    /// The class has no access modifier and is therefore internal, so only this assembly can read
    /// the constants.
    /// </summary>
    static class DatabaseVersions
    {
        /// <summary>
        /// Current holds 227, the same value as the last constant. A new version needs a new
        /// constant and Current raised to match, since nothing here links the two.
        /// </summary>
        internal const int Current = 227;
        internal const int Release_CAPI_Alpha_Sprint_04 = 2;
        internal const int Release_CAPI_Alpha_Sprint_06 = 3;
        internal const int Release_CAPI_Alpha_Sprint_09 = 6;
        internal const int Release_CAPI_Alpha_Sprint_10 = 7;
        internal const int Release_CAPI_Alpha_Sprint_11 = 8;
        internal const int Release_CAPI_Alpha_Sprint_12 = 9;
        internal const int CAPI_Release2_Sprint_02 = 101;
        internal const int CAPI_Release2_Sprint_04 = 104;
        internal const int CAPI_Release2_Sprint_06 = 106;
        internal const int CAPI_Release2_Sprint_07 = 107;
        internal const int CAPI_Release3_Sprint_04 = 108;
        internal const int CAPI_Release3_Sprint_05 = 109;
        internal const int CAPI_Release3_Sprint_06 = 110;
        internal const int CAPI_Q4_Sprint_05 = 111;
        internal const int CAPI_Q4_Sprint_06 = 112;
        /// <summary>
        /// The two Bugfix values, 120 and 121, sit below 200, so they order before every constant
        /// that follows them.
        /// </summary>
        internal const int CAPI_2013_Q4_Sprint_07_Bugfix = 120;
        internal const int CAPI_2013_Q4_Sprint_09_Bugfix = 121;
        internal const int CAPI_2013_Q4_Sprint_07 = 200;
        internal const int CAPI_2013_Q4_Sprint_08 = 201;
        internal const int CAPI_2013_Q4_Sprint_09 = 202;
        internal const int CAPI_2013_Q4_Sprint_10 = 203;
        internal const int CAPI_2013_Q4_Sprint_11 = 204;
        internal const int CAPI_2014_Q1_Sprint_1 = 205;
        internal const int CAPI_2014_Q1_Sprint_02 = 206;
        internal const int CAPI_2014_Q2_Sprint_01 = 207;
        internal const int CAPI_2014_Q2_Sprint_04 = 208;
        internal const int CAPI_2014_Q4_Sprint_06 = 209;
        internal const int CAPI_2015_Q1_Sprint_01 = 210;
        internal const int CAPI_2015_Q1_Sprint_03 = 211;
        internal const int CAPI_2015_Q1_Sprint_05 = 212;
        internal const int CAPI_2015_Q2_Sprint_05 = 213;
        internal const int CAPI_2015_Q3_Sprint_02 = 214;
        internal const int CAPI_2015_Q3_Sprint_04 = 215;
        internal const int CAPI_2015_Q4_Sprint_05 = 216;
        internal const int CAPI_2016_Q2_Sprint_07 = 217;
        internal const int CAPI_2017_Q4_Sprint_04_HOTFIX_01 = 218;
        internal const int CAPI_2019_Q3_Sprint_03_Hotfix_02 = 219;
        internal const int CAPI_2020_Q1_Sprint_02 = 220;
        internal const int CAPI_2020_Q1_Sprint_04 = 221;
        internal const int CAPI_2020_Q1_Sprint_05 = 222;
        internal const int CAPI_2020_Q2_Sprint_01 = 223;
        internal const int CAPI_2020_Q2_Sprint_02 = 224;
        internal const int CAPI_2021_Q1_Sprint_03 = 225;
        internal const int CAPI_2022_P2_Sprint_04 = 226;
        /// <summary>
        /// The int values convert implicitly wherever the migration interfaces take long old and
        /// new versions.
        /// </summary>
        internal const int CAPI_2023_P1_Sprint_03 = 227;
    }
}
