/*
 * Placeholder block that reports the block type passed in, or the enum default when built with no
 * argument, and counts as whitespace only.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	internal sealed class NullBlock : BlockBase
	{
		private readonly BlockType _blockType;

		public NullBlock()
		{
		}

		public NullBlock(BlockType blockType)
		{
			this._blockType = blockType;
		}

		public override BlockType BlockType
		{
			get
			{
				return this._blockType;
			}
		}

		protected override bool IsWhitespaceOnly { get { return true; } }
	}
}
