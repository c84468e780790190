namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using System.IO;

	using TordeRia.Nfield.InterviewEngine.Helpers;

	/// <summary>
	/// A picture block, with the syntax:
	/// 
	/// {9"picture-file-name"}
	/// 
	/// The file name specified is relative to the application root.
	/// </summary>
	[BlockDefinition(BlockType.Picture)]
	internal sealed class PictureBlock : PictureBlockBase
	{
		public override BlockType BlockType
		{
			get
			{
				return BlockType.Picture;
			}
		}

		/// <summary>
		/// This syntax carries only the file name argument.
		/// </summary>
		protected override IArgument ReadFileNameArgument(Stream reader, IArgumentFactory argumentFactory, IBlockFactory blockFactory)
		{
			Ensure.ArgumentNotNull(reader, "reader");

			return argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
		}
	}
}
