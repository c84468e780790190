using Nfield.Capi.Client.Core.Business;

namespace Nfield.Capi.Client.Forms.Models
{
    /// <summary> Internal. Item of a Selector setting.</summary>
    internal class SelectorOption : ISelectableItem
    {
        /// <summary>
        /// Option of a selector setting. Id tells options apart where their texts are equal.
        /// </summary>
        public int Id { get; set; }
        public bool Selected { get; set; }
        public string Value { get; set; }
    }
}
