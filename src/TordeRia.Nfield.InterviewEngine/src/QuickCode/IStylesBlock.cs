/*
 * A block that lists Style entries.
 */
using System.Collections.Generic;
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IStylesBlock : IBlock
    {

        IEnumerable<Style> Styles { get; }
    }
}
