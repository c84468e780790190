/*
 * Distinct codes for StartActivityForResult, so each returned result can be matched to what
 * started it.
 */
namespace Nfield.Capi.Client.Core.Media
{
    public static class ActivityRequestCodes
    {
        public const int PlayMedia = 1;
        public const int Capture = 2;
        public const int Alignment = 3;
    }
}
