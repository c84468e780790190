/*
 * Two distinct integer codes: 1 for playing media and 2 for capture.
 */
namespace Nfield.Capi.Client.Core
{
    public static class ActivityRequestCodes
    {
        public const int PlayMedia = 1;
        public const int Capture = 2;
    }
}
