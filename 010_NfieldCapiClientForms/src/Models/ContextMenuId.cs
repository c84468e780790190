/*
 * Names six context menu entries, from StartTest to CopyTestLink.
 */
namespace Nfield.Capi.Client.Forms.Models
{
    public enum ContextMenuId
    {
        StartTest,
        ShowInstructions,
        ShowInstructionsImage,
        EditSamplingPoint,
        SetSamplingPointResponseCode,
        CopyTestLink
    }
}
