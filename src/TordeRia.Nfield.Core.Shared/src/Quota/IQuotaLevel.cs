using System.Collections.Generic;

namespace TordeRia.Nfield.Quota
{
    /// <summary>
    /// A whole quota is passed around as its root level, as IQuotaTraverser shows. Target and
    /// SuccessfulCount may be null, and lifted comparisons with null are false, e.g.
    /// SuccessfulCount &gt;= Target is false when Target is null.
    /// </summary>
    public interface IQuotaLevel
    {
        string Id { get; }

        string Name { get; set; }

        /// <summary>
        /// Target for quota level
        /// </summary>
        int? Target { get; set; }

        /// <summary>
        /// Count of successful interviews ocurred in the level
        /// </summary>
        int? SuccessfulCount { get; set; }

        /// <summary>
        /// Flag indicating whether level is to be counted in the quota
        /// </summary>
        bool? IsQuotaCounted { get; set; }

        /// <summary>
        /// A value indicating the minimum number of non-empty Levels requiring to be filled for the containing quota because the "Minimum required filling" value.
        /// </summary>
        int MinimumRequiredFilling { get; set; }

        /// <summary>
        /// Child attributes
        /// </summary>
        ICollection<IQuotaAttribute> AttributesAsInterface { get; }
    }
}
