/*
 * Marks a renderer class with the block type it handles; because AllowMultiple is set, one class
 * can carry several of these attributes and serve several block types.
 */
using System;
using TordeRia.Nfield.InterviewEngine.QuickCode;

// ReSharper disable once CheckNamespace
namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BlockRendererDefinitionAttribute : Attribute
    {
        public BlockRendererDefinitionAttribute(BlockType blockType)
        {
            BlockType = blockType;
        }
        public BlockType BlockType { get; private set; }
    }
}
