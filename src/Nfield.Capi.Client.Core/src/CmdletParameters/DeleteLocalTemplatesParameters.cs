/*
 * Names a domain and the templates to delete from it. Both setters run Ensure.ArgumentNotNull, so
 * neither value can be replaced by null through the property, and both getters call
 * EnsureInitialized first. ToString logs the domain id and the number of templates, not their
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class DeleteLocalTemplatesParameters : CmdletParametersBase
    {
        #region Fields

        private string _domainId;

        private IEnumerable<string> _templatesToDelete;

        #endregion

        #region Properties

        /// <summary>
        /// Unlike SurveyIdParameters, only null is checked here, not an empty string.
        /// </summary>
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

        /// <summary>
        /// Gets or sets which templates will be deleted.
        /// </summary>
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
                _templatesToDelete = value;
            }
        }

        #endregion

        #region Overrides of CmdletParametersBase

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Count() enumerates the sequence, so a lazy query is run again each time this is
            // logged. Domain D1 with three templates gives "Domain id: D1, Templates: 3".
            return string.Format("Domain id: {0}, Templates: {1}", DomainId, TemplatesToDelete.Count());
        }

        #endregion
    }
}
