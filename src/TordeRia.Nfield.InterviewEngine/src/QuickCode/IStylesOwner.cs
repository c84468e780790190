/*
 * Anything that exposes its styles and accepts more of them through AddStyles.
 */
using System.Collections.Generic;
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IStylesOwner
    {
        IEnumerable<Style> Styles { get; }

        void AddStyles(IEnumerable<Style> styles);
    }
}
