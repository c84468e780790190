/*
 * Stores an IVariable for protobuf-net by spreading its single Value across typed slots. To fills
 * the slot that matches the value's runtime type. From rebuilds a Variable from the array slot, or
 * else from the scalar slots. Null maps to null both ways.
 */
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.Extensions;
using ProtoBuf;
using System;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.Protobuf
{
    [ProtoContract(AsReferenceDefault = true)]
    internal class VariableSurrogate
    {
        [ProtoMember(1)]
        public int Index { get; set; }

        [ProtoMember(2)]
        public IVariable[] ArrayValue { get; set; }

        [ProtoMember(3)]
        public int? IntValue { get; set; }

        [ProtoMember(4)]
        public double? DoubleValue { get; set; }

        [ProtoMember(5)]
        public string StringValue { get; set; }

        [ProtoMember(6)]
        public DynamicBlockBase DynamicBlockValue { get; set; }

        [ProtoMember(7)]
        public IExpressionEvaluatorResult ExpressionEvaluatorResult { get; set; }

        [ProtoConverter]
        public static IVariable From(VariableSurrogate variableSurrogate)
        {
            if (variableSurrogate == null)
                return null;

            // An array variable is rebuilt with its stored Index.
            if (variableSurrogate.ArrayValue != null)
            {
                return new Variable(0, variableSurrogate.Index, variableSurrogate.ArrayValue);
            }

            // The slots are offered in the order int, double, string, dynamic block, expression
            // result, with a non-null test; the order only matters if To filled more than one.
            var value = new object[] { variableSurrogate.IntValue, variableSurrogate.DoubleValue, variableSurrogate.StringValue, variableSurrogate.DynamicBlockValue, variableSurrogate.ExpressionEvaluatorResult }
                .Find(v => v != null);

            return new Variable(0, variableSurrogate.Index, value);
        }

        [ProtoConverter]
        public static VariableSurrogate To(IVariable var)
        {
            if (var == null)
                return null;

            // Each slot takes the Value only if its runtime type matches, so an int goes to
            // IntValue alone and never to DoubleValue; a Value of any other type fills no slot and
            // is not written.
            return new VariableSurrogate
            {
                Index = var.Index,
                ArrayValue = var.Value as IVariable[],
                IntValue = var.Value is int ? (int)var.Value : (int?)null,
                DoubleValue = var.Value is double ? (double)var.Value : (double?)null,
                StringValue = var.Value as string,
                ExpressionEvaluatorResult = var.Value as IExpressionEvaluatorResult,
                DynamicBlockValue = var.Value as DynamicBlockBase
            };
        }
    }
}
