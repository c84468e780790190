using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace TordeRia.Nfield.Quota
{
    /// <summary>
    /// A quota is a tree that alternates attributes and levels: an attribute holds levels, and each
    /// level holds attributes.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix")]
    public interface IQuotaAttribute
    {
        string Name { get; }

        /// <summary>
        /// Odin Expression of the Quota Element
        /// </summary>
        string OdinVariable { get; set; }

        /// <summary>
        /// Child levels
        /// </summary>
        ICollection<IQuotaLevel> LevelsAsInterface { get; }
    }
}
