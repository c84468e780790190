/*
 * Base for picture blocks. Reading calls the subclass's ReadFileNameArgument and stores the
 * argument it returns as RelativeFileNameArgument, so each subclass decides what it reads before
 * the file name.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using System.IO;

	using TordeRia.Nfield.InterviewEngine.Helpers;

	internal abstract class PictureBlockBase : CompoundBlockBase, IPictureBlock
	{
		protected abstract IArgument ReadFileNameArgument(Stream reader, IArgumentFactory argumentFactory, IBlockFactory blockFactory);

		public IArgument RelativeFileNameArgument { get; protected set; }

		protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
		{
			Ensure.ArgumentNotNull(reader, "reader");

			this.RelativeFileNameArgument = this.ReadFileNameArgument(reader, argumentFactory, blockFactory);
		}
	}
}
