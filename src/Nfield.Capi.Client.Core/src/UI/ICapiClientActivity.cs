/*
 * Wraps activity calls that take INativeObjectWrapper arguments: setting the content view,
 * finishing, starting an activity for a request code, and reading the context and portrait state.
 */
using Nfield.Capi.Client.Core.AndroidWrap;

namespace Nfield.Capi.Client.Core.UI
{
    public interface ICapiClientActivity
    {
        void SetContentView(INativeObjectWrapper viewWrapper);

        void Finish();

        void StartActivityForResult(INativeObjectWrapper intent, int requestCode);

        object ActivityContext { get; }

        bool IsActivityInPortraitMode { get; }
    }
}
