/*
 * Holds plain text created at run time, with Text as its ProtoMember field. It counts as
 * whitespace only when Text is empty after trimming spaces and tabs, so "\t " qualifies but "\n"
 * does not.
 */
using System;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [ProtoContract(AsReferenceDefault = true)]
    internal sealed class DynamicSimpleTextBlock : DynamicBlockBase, ISimpleTextBlock
    {
        public override BlockType BlockType => BlockType.SimpleText;

        [ProtoMember(1)]
        public string Text { get; set; }

        public void RemoveTrailingLineBreak()
        {

        }

        public bool IsInterviewDependent { get; set; }

        protected override bool IsWhitespaceOnly => string.IsNullOrEmpty(Text.Trim(' ', '\t'));

        public override string ToString()
        {
            return Text;
        }
    }
}
