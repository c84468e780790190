/*
 * Holds one template name, rejected when null or empty and readable only after Initialize. With no
 * ToString override, it logs as the base class's empty string.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters;

internal sealed class GetLocalThemesParameters : CmdletParametersBase
{
    #region Constructors

    #endregion

    #region Fields

    private string _templateName;
    #endregion

    #region Properties

    public string TemplateName
    {
        get
        {
            EnsureInitialized();
            return _templateName;
        }
        set
        {
            Ensure.ArgumentNotNullOrEmptyString(value, "TemplateName");
            _templateName = value;
        }
    }
    #endregion

    #region Methods
    #endregion
}
