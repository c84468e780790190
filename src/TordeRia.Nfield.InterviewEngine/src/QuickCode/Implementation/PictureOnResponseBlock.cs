namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using System.IO;

	using TordeRia.Nfield.InterviewEngine.Helpers;

	/// <summary>
	/// A picture block, with the syntax:
	/// 
	/// {-25<response-id>"picture-file-name"}
	/// 
	/// The file name specified is relative to the application root.
	/// </summary>
	[BlockDefinition(BlockType.PictureOnResponse)]
	internal sealed class PictureOnResponseBlock : PictureBlockBase
	{
		public override BlockType BlockType
		{
			get
			{
				return BlockType.PictureOnResponse;
			}
		}

		protected override IArgument ReadFileNameArgument(Stream reader, IArgumentFactory argumentFactory, IBlockFactory blockFactory)
		{
			Ensure.ArgumentNotNull(reader, "reader");

			// The response id is read and discarded so the file name argument comes next.
			argumentFactory.CreateArgumentFromReader(this, reader, blockFactory); // Response-id
			return argumentFactory.CreateArgumentFromReader(this, reader, blockFactory); // File name
		}
	}
}
