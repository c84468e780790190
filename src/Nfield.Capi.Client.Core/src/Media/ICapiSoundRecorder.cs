/*
 * Runs and undoes a sound-recorder action over a position and length.
 */
namespace Nfield.Capi.Client.Core.Media
{
    public interface ICapiSoundRecorder
    {
        void Execute(int position, int length, string argument);

        void UndoExecute(int position, int length, string action);
    }

}
