/*
 * Extends SurveyIdParameters with the names of local media, the server media as FileWithHash
 * entries and a local file path. All three are filled through Initialize and readable only
 * afterwards.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters;

internal sealed class GetMediaToDownloadParameters : SurveyIdParameters
{
    #region Constructors

    #endregion

    #region Fields

    private IEnumerable<string> _localMedia;

    private IEnumerable<FileWithHash> _mediaOnServer;

    private string _filePath;
    #endregion

    #region Properties

    /// <summary>
    /// Both collections are checked only for null; empty sequences pass and are kept by reference.
    /// </summary>
    public IEnumerable<string> LocalMedia
    {
        get
        {
            EnsureInitialized();
            return _localMedia;
        }
        set
        {
            Ensure.ArgumentNotNull(value, "LocalMedia");
            _localMedia = value;
        }
    }

    public IEnumerable<FileWithHash> MediaOnServer
    {
        get
        {
            EnsureInitialized();
            return _mediaOnServer;
        }
        set
        {
            Ensure.ArgumentNotNull(value, "MediaOnServer");
            _mediaOnServer = value;
        }
    }

    /// <summary>
    /// Initialize matches on the property name, so the input key must be LocalFilePath and not the
    /// field's name.
    /// </summary>
    public string LocalFilePath
    {
        get
        {
            EnsureInitialized();
            return _filePath;
        }
        set
        {
            Ensure.ArgumentNotNullOrEmptyString(value, "LocalFilePath");
            _filePath = value;
        }
    }
    #endregion

    #region Methods
    #endregion
}
