using System.Collections.Generic;
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters;

/// <summary>
/// The domain id is required to be non-null, and the template names may be an empty sequence.
/// </summary>
internal sealed class DeleteLocalTemplatesParameters : CmdletParametersBase
{
    #region Constructors

    #endregion

    #region Fields

    private string _domainId;
    private IEnumerable<string> _templatesToDelete;

    #endregion

    #region Properties

    public string DomainId
    {
        get
        {
            EnsureInitialized();
            return _domainId;
        }
        set
        {
            Ensure.ArgumentNotNull(value, "DomainId");
            _domainId = value;
        }
    }

    public IEnumerable<string> TemplatesToDelete
    {
        get
        {
            EnsureInitialized();
            return _templatesToDelete;
        }
        set
        {
            Ensure.ArgumentNotNull(value, "TemplatesToDelete");
            // The reference is stored without copying, so later changes to the source collection
            // show through this property.
            _templatesToDelete = value;
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Return a string indicating current state of the of the instance of DeleteLocalTemplatesParameters.
    /// </summary>
    /// <returns>A string indicating current state of the of the instance of DeleteLocalTemplatesParameters.</returns>
    public override string ToString()
    {
        // Only the domain id is logged; the number and names of the templates are not.
        return "domain id: {0}".FormatInvariant(this.DomainId);
    }

    #endregion
}
