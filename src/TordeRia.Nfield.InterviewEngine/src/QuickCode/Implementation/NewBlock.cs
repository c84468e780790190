/*
 * Holds the top-level interview block. It reads a count-prefixed list of arguments and then its
 * nested blocks, moves certain leading setup blocks, and keeps lookups of subroutines and language
 * blocks that ignore case. The Find methods that take a language send the search to the matching
 * language block. Some of them fall back to this block's own content when the language is unknown,
 * and others return null. Later lookups depend on AddSubroutine and AddLanguage having registered
 * the blocks.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using System;
	using System.Collections.Generic;
	using System.IO;

	using TordeRia.Nfield.InterviewEngine.Extensions;
	using TordeRia.Nfield.InterviewEngine.Helpers;
	using TordeRia.Nfield.StructuredDocuments;

	[BlockDefinition(BlockType.New)]
	internal sealed class NewBlock : LanguageItemOwnerBlock, INewBlock
	{
		private readonly List<IArgument> _arguments = new List<IArgument>();
		/// <summary>
		/// Keys compare ordinally and ignore case, so registering a name that differs only in case
		/// replaces the earlier entry.
		/// </summary>
		private readonly Dictionary<string, ISubroutineBlock> _subroutines = new Dictionary<string, ISubroutineBlock>(StringComparer.OrdinalIgnoreCase);
		internal readonly Dictionary<string, ILanguageBlock> _languages = new Dictionary<string, ILanguageBlock>(StringComparer.OrdinalIgnoreCase);

		public override BlockType BlockType
		{
			get
			{
				return BlockType.New;
			}
		}

		protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
		{
			Ensure.ArgumentNotNull(reader, "reader");

			IIntegerArgument count = (IIntegerArgument)argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);

			// The sign of the count is ignored: a count of -3 reads three arguments, the same as a
			// count of 3.
			for (int i = 0; i < Math.Abs(count.Value); i++)
			{
				// No matter how many arguments, just read them
				IArgument argument = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
				this._arguments.Add(argument);
			}

			this.ReadInnerBlocks(reader, blockFactory, argumentFactory);
		}

		public override void RearrangeBlocks(IBlockFactory blockFactory, IArgumentFactory argumentFactory)
		{
			// Scans the leading children and moves Template, Record and UserInterfaceOptions
			// blocks so that each moved block lands after the one moved before it, which keeps
			// their relative order. The scan stops at the first block that is in neither list.
			IDocumentElement<IBlock> child = this.FirstChild;
			// Null until the first block is moved; that first block is placed by InsertChild with
			// no anchor.
			IDocumentElement<IBlock> anchor = null;

			while (child != null)
			{
				BlockType blockType = child.Element.BlockType;
				if (blockType.IsOneOf(BlockType.Template, BlockType.Record, BlockType.UserInterfaceOptions))
				{
					anchor = this.RearrangeChild(child, anchor);
				}
				else if (!blockType.IsOneOf(
					BlockType.Intro,
					BlockType.Introduction,
					BlockType.TextStyleReference,
					BlockType.Put,
					BlockType.Subroutine,
					BlockType.SimpleText,
					BlockType.Comment,
					BlockType.SampleData))
				{
					break;
				}

				child = child.NextSibling;
			}

			// Base rearranging runs after this reordering, so it sees the new child order.
			base.RearrangeBlocks(blockFactory, argumentFactory);
		}

		private IDocumentElement<IBlock> RearrangeChild(IDocumentElement<IBlock> child, IDocumentElement<IBlock> insertAfter)
		{
			this.RemoveChild(child);
			if (insertAfter == null)
			{
				this.InsertChild(child);
			}
			else
			{
				this.InsertChildAfter(child, insertAfter);
			}

			return child;
		}

		public IQuestionBlock FindQuestion(int questionNumber, string language)
		{
			if (!string.IsNullOrEmpty(language))
			{
				// When a language is given but was never registered, the result is null; there is
				// no fallback to this block's own questions.
				return this.FindLanguage(language)?.FindQuestion(questionNumber);
			}

			return this.FindQuestion(questionNumber);
		}

		public ICompoundBlock FindIntroductionBlock(string language)
		{
			if (string.IsNullOrEmpty(language))
			{
				return this.IntroductionBlock;
			}

			// Intro lookups also return null for an unknown language, unlike the category list and
			// end page lookups below.
			return this.FindLanguage(language)?.IntroductionBlock;
		}

		public ICompoundBlock FindIntroBlock(string language)
		{
			if (string.IsNullOrEmpty(language))
			{
				return this.IntroBlock;
			}

			return this.FindLanguage(language)?.IntroBlock;
		}

		public IListBlock FindCategoryList(string listId, string language)
		{
			if (string.IsNullOrEmpty(language))
			{
				return this.FindCategoryList(listId);
			}

			ILanguageBlock languageBlock = this.FindLanguage(language);
			if (languageBlock != null)
			{
				return languageBlock.FindCategoryList(listId);
			}

			// An unknown language falls back to this block's own category lists.
			return this.FindCategoryList(listId);
		}

		public IEndpageBlock FindEndpageBlock(int endReason, string language)
		{
			if (string.IsNullOrEmpty(language))
			{
				return this.FindEndpageBlock(endReason);
			}

			ILanguageBlock languageBlock = this.FindLanguage(language);
			if (languageBlock != null)
			{
				return languageBlock.FindEndpageBlock(endReason);
			}

			return this.FindEndpageBlock(endReason);
		}

		public IPageBlock FindPageBlock(string id, string language)
		{
			// The language must not be null, because Dictionary throws ArgumentNullException for a
			// null key. An unknown language returns null with no fallback.
			if (this._languages.TryGetValue(language, out var langBlock))
			{
				return langBlock.FindPage(id);
			}

			return null;
		}

		public void AddSubroutine(ISubroutineBlock subroutine)
		{
			Ensure.ArgumentNotNull(subroutine, "subroutine");

			// Assigning through the indexer means a later subroutine with the same name replaces
			// the earlier one.
			this._subroutines[subroutine.SubroutineName] = subroutine;
		}

		public ISubroutineBlock FindSubroutine(string name)
		{
			return this._subroutines.TryGetValue(name, out var subroutine) ? subroutine : null;
		}

		public IInitBlock InitBlock { get; set; }

		public void AddLanguage(ILanguageBlock language)
		{
			Ensure.ArgumentNotNull(language, "language");

			// Language blocks are keyed by the text of their Language argument, which is the
			// string that FindLanguage expects.
			this._languages[language.Language.Text] = language;
		}

		public ILanguageBlock FindLanguage(string language)
		{
			return this._languages.TryGetValue(language, out var block) ? block : null;
		}

		public IMatrixBlock FindMatrixBlock(string id, string language)
		{
			if (this._languages.TryGetValue(language, out var block))
			{
				return block.FindMatrix(id);
			}

			return null;
		}
	}
}
