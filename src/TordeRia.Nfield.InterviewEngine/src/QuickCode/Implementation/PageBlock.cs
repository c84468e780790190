/*
 * Reads a page block and, when the page is a translated copy, registers it under its id with the
 * nearest language-item owner above it. The id comes from the first IIdBlock inside the page, so
 * nested blocks must be read before the translation check. RearrangeBlocks makes sure every page
 * has a UserInterfaceOptions child before base rearranging runs.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using System.IO;

	using TordeRia.Nfield.InterviewEngine.Extensions;
	using TordeRia.Nfield.InterviewEngine.Helpers;
	using TordeRia.Nfield.StructuredDocuments;

	[BlockDefinition(BlockType.Page)]
	internal sealed class PageBlock : CompoundBlockBase, IPageBlock
	{
		public override BlockType BlockType
		{
			get
			{
				return BlockType.Page;
			}
		}

		protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
		{
			Ensure.ArgumentNotNull(reader, "reader");

			// The byte is read only to move the stream on to the inner blocks.
			reader.ReadByte(); // Page type (never used)
			this.ReadInnerBlocks(reader, blockFactory, argumentFactory);
			if (this.IsTranslation())
			{
				this.RegisterWithHoldingBlock();
			}
		}

		public bool TryGetId(out string id)
		{
			var idBlock = this.FindElement<IIdBlock>(e => true);
			if (idBlock != null)
			{
				id = idBlock.Id;
				return true;
			}

			id = null;
			return false;
		}

		public override void RearrangeBlocks(IBlockFactory blockFactory, IArgumentFactory argumentFactory)
		{
			// Before rearranging, try to find an existing UserInterfaceOptions block
			// If none is found, add an empty one:
			if (this.FindElement<IUserInterfaceOptionsBlock>(e => true) == null)
			{
				this.InsertChild(new UserInterfaceOptionsBlock());
			}
			
			base.RearrangeBlocks(blockFactory, argumentFactory);
		}

		public bool IsTranslation()
		{
			ILanguageItemOwnerBlock rootBlock = this.FindTypedParent<ILanguageItemOwnerBlock>();

			string id;
			this.TryGetId(out id);
			// A page counts as a translation only when it has an id and the nearest
			// ILanguageItemOwnerBlock ancestor has no page with that id; a page without an id
			// never counts.
			return id != null && rootBlock.FindPage(id) == null;
		}

		private void RegisterWithHoldingBlock()
		{
			// Register with the holding block...
            var langBlock = this.FindTypedParent<ILanguageBlock>();
			// Only pages that sit inside a language block are registered.
			if (langBlock != null)
			{
                // Store it in the root block where we can look for it later...
                ILanguageItemOwnerBlock holdingBlock = this.FindTypedParent<ILanguageItemOwnerBlock>();
				string id;
				this.TryGetId(out id);
				if (id != null)
				{
					holdingBlock.SetPageBlock(id, this);
				}
			}
		}
	}
}
