using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    /// <summary>
    /// The defintion attribute for block renderers.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
    internal sealed class BlockRendererDefinitionAttribute : System.Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BlockRendererDefinitionAttribute" /> class.
        /// </summary>
        /// <param name="blockType">Type of the block.</param>
        public BlockRendererDefinitionAttribute(BlockType blockType)
        {
            // AllowMultiple lets one renderer class register for several block types.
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
