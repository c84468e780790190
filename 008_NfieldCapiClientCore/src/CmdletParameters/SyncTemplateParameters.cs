/*
 * Wraps one TemplateInfo as a parameter, guarding the setter against null.
 */
using TordeRia;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
  internal class SyncTemplateParameters : CmdletParametersBase
  {
    private TemplateInfo _templateInfo;

    #region Browsable properties

    public TemplateInfo TemplateInfo
    {
      get
      {
        EnsureInitialized();
        return _templateInfo;
      }
      set
      {
        Ensure.ArgumentNotNull(value, "TemplateInfo");
        _templateInfo = value;
      }
    }
    #endregion

    /// <summary>
    /// ToString reads the domain id, template id and file size through the getter, so a
    /// TemplateInfo must be set first.
    /// </summary>
    public override string ToString()
    {
      return "Domain id: {0}, template id: {1}, file size: {2}".FormatInvariant(TemplateInfo.DomainId,
                                                                                TemplateInfo.TemplateId,
                                                                                TemplateInfo.FileSize);
    }
  }
}
