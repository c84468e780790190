using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    /// <summary>
    /// The defintion attribute for block renderers.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
    internal sealed class DataMapRendererDefinitionAttribute : System.Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataMapRendererDefinitionAttribute" /> class.
        /// </summary>
        /// <param name="blockType">Type of the block.</param>
        public DataMapRendererDefinitionAttribute(BlockType blockType)
        {
            // AllowMultiple lets one data map renderer class serve several block types.
            this.BlockType = blockType;
        }

        /// <summary>
        /// Gets the type of the block.
        /// </summary>
        /// <value>
        /// The type of the block.
        /// </value>
        public BlockType BlockType { get; private set; }
    }
}
