/*
 * Collects a compound block's direct children in order by following FirstChild and NextSibling
 * links. A block without children yields an empty list, and grandchildren are not included.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.QuickCode.Implementation;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Extensions
{
	internal static class CompoundBlockBaseExtensions
	{
		public static List<StructuredDocuments.IDocumentElement<IBlock>> AllChildren(this CompoundBlockBase block)
		{
			var children = new List<StructuredDocuments.IDocumentElement<IBlock>>();
			var child = block.FirstChild;

			while (child != null)
			{
				children.Add(child);
				child = child.NextSibling;
			}
			return children;
		}
	}
}
