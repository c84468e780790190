/*
 * Tags a renderer class with the question type it handles; AllowMultiple lets a single class carry
 * several tags, one for each type.
 */
using System;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class QuestionInputItemRendererDefinitionAttribute : Attribute
    {
        public QuestionInputItemRendererDefinitionAttribute(QuickCodeQuestionType questionType)
        {
            QuestionType = questionType;
        }

        public QuickCodeQuestionType QuestionType { get; private set; }
    }
}
