/*
 * The common result of evaluating an expression. It converts to double, rounded int and bool,
 * exposes integer values, tells whether it is defined and whether it depends on the interview, and
 * can be rendered as JavaScript.
 */
using System;
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.Expression;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    /// <summary>
    /// It is a ProtoContract without AsReferenceDefault, so results are serialized by value; the
    /// ProtoInclude numbers tag each concrete result type in the stream.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(1000, typeof(DoubleExpressionEvaluatorResult))]
    [ProtoInclude(1001, typeof(CodeExpressionEvaluatorResult))]
    [ProtoInclude(1002, typeof(BlockEvaluatorResult))]
    [ProtoInclude(1004, typeof(RangeExpressionEvaluatorResult))]
    [ProtoInclude(1005, typeof(SemicolonExpressionEvaluatorResult))]
    [ProtoInclude(1006, typeof(StringExpressionEvaluatorResult))]
    [ProtoInclude(1007, typeof(GeneralEvaluatorResult))]
    [ProtoInclude(1008, typeof(QuestionDataEvaluatorResult))]
    [ProtoInclude(1009, typeof(FormQuestionEvaluatorResult))]
    [ProtoInclude(1010, typeof(IdEvaluatorResult))]
    internal interface IExpressionEvaluatorResult : IComparable<IExpressionEvaluatorResult>
    {
        double ToDouble();
        int ToRoundedInt32();
        bool ToBoolean();
        IEnumerable<int> Values { get; }
        /// <summary>
        /// GetValues takes a function from string id to int code, so results that hold ids can be
        /// mapped to codes.
        /// </summary>
        IEnumerable<int> GetValues(Func<string, int> idToCode);
        bool IsDefined { get; }
        bool IsInterviewDependent { get; }
        
        string JavaScriptRepresentation { get; }

        /// <summary>
        /// QuestionNumber is part of the result contract, so a result can carry the question it
        /// refers to.
        /// </summary>
        int QuestionNumber { get; }
    }
}
