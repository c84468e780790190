/*
 * A compound response block exposing display text, answer code, a string column offset, option
 * flags, an int response code, an id, properties and a base response block.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IResponseBlock : ICompoundBlock
    {

        ICompoundBlock DisplayText { get; }

        string AnswerCode { get; }

        string ColumnOffset { get; }

        QuestionnaireItemOptions Options { get; }

        int ResponseCode { get; }

        string Id { get; }

        IPropertiesBlock Properties { get; }

        IResponseBlock BaseResponseBlock { get; }
    }
}
