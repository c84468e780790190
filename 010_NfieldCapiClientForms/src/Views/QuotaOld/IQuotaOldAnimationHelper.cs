/*
 * Animates a quota tree node view's children stack from an item height, with a logger. One
 * overload also takes whether the node is a parent.
 */
using Serilog;

namespace Nfield.Capi.Client.Forms.Views.QuotaOld
{
    public interface IQuotaOldAnimationHelper
    {
        void AnimateChildrenStack(ILogger logger, QuotaOldTreeNodeContentView contentView, double itemHeight);

        void AnimateChildrenStack(ILogger logger, QuotaOldTreeNodeContentView contentView, double itemHeight, bool isParent);
    }
}
