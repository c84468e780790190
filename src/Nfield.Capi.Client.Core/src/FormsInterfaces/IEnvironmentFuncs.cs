/*
 * Gathers platform services behind one interface: logging delegates, file and asset access, media
 * and camera launching, screen orientation, memory info, web cache clearing, app exit and dialogs.
 * Each log level is a Func that takes two strings and returns an int, so callers can pass them
 * around as plain delegates.
 */
namespace Nfield.Capi.Client.Core.FormsInterfaces
{
    using Nfield.Capi.Client.Core.CommandParameters;
    using Nfield.Capi.Client.Core.Interviewing;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;

    public interface IEnvironmentFuncs
    {
        Func<string, string, int> LogMethodVerbose { get; }
        Func<string, string, int> LogMethodDebug { get; }
        Func<string, string, int> LogMethodInfo { get; }
        Func<string, string, int> LogMethodWarn { get; }
        Func<string, string, int> LogMethodError { get; }
        Func<string, string, int> LogMethodWtf { get; }

        void InitPath(string path);

        string Encode(string path);

        string GetUriForFile(string path);

        /// <summary>
        /// Turns a platform int result code into a yes or no.
        /// </summary>
        bool ItIsResultOk(int result);

        Type MediaPlayerActivityType { get; }

        void OpenLocationSettings();

        /// <summary>
        /// Locks the screen to an orientation, or unlocks it with Any.
        /// </summary>
        void SetRequestedOrientation(AllowedRequestedOrientations orientation);

        /// <summary>
        /// Obsolete here only makes the compiler warn at call sites; it does not stop OpenPdf or
        /// OpenImage from being called.
        /// </summary>
        [Obsolete("Must be replaced with Xamarin.Essentials Launcher.OpenAsync Nfield.Capi.Client.Forms.Core")]
        void OpenPdf(string path);

        [Obsolete("Must be replaced with Xamarin.Essentials Launcher.OpenAsync Nfield.Capi.Client.Forms.Core")]
        void OpenImage(string path);

        void OpenMediaPlayer(MediaCommandParameter mediaInfo, string baseMediaPath);

        /// <summary>
        /// Unlike OpenMediaPlayer, this method also takes a capture media path.
        /// </summary>
        void OpenVideoWithRecorder(MediaCommandParameter mediaInfo, string baseMediaPath, string captureMediaPath);

        void OpenCamera(string path);

        void ClearWebCache();

        bool ExistsAssetFile(string filePath);

        Stream GetAssetsFile(string path);

        string GetResourceString(string resourceName);

        int MediaDuration(string mediaPath);

        long ElapsedRealtime();

        string GetStringExtra(string key);

        (long AvailableMegs, long TotalMegs) GetMemoryInfo();

        void InitApiClientSession();

        void QuitApplication();

        void ShowPopupMenu(
            object view, IEnumerable<string> commands, Action<string> itemClickedCommand);

        /// <summary>
        /// A dialog with only the OK button, which cannot be dismissed by tapping outside it.
        /// </summary>
        Task<bool> ShowDialogNotCancelableByTouchingOutside(string titleText, string messageText, string OkText);

        /// <summary>
        /// Adds a cancel button text to the OK-only overload; the next overload also takes isHtml
        /// for the message.
        /// </summary>
        Task<bool> ShowDialogNotCancelableByTouchingOutside(string titleText, string messageText, string OkText, string cancelText);

        Task<bool> ShowDialogNotCancelableByTouchingOutside(string titleText, string messageText, string OkText, string cancelText, bool isHtml);
    }
}
