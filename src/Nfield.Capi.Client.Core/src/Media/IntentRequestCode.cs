namespace Nfield.Capi.Client.Core.Media
{
    /// <summary>
    /// Request codes of the activities the core starts; the main activity hands code 3 back to
    /// IMediaManager.AlignmentEnded.
    /// </summary>
    internal static class IntentRequestCode
    {
        public const int AlignCameraIntent = 3;
    }
}
