using Nfield.Capi.Client.Core.Media;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Media;

/// <summary>
/// The questionnaire's record block on the device: Execute starts the microphone into the
/// interview's captured-media file (named by the block, or after the record field's position);
/// going back over the block (UndoExecute) stops it.
/// </summary>
[Binding(typeof(ICapiSoundRecorder), Behavior = BindingBehavior.Singleton)]
public class CapiSoundRecorder : ICapiSoundRecorder
{
    private readonly IAudioRecorder _audioRecorder;
    private readonly IPathProvider _pathProvider;
    private readonly ICurrentInterviewRepository _currentInterviewRepository;

    public CapiSoundRecorder(IAudioRecorder audioRecorder, IPathProvider pathProvider, ICurrentInterviewRepository currentInterviewRepository)
    {
        Ensure.ArgumentNotNull(audioRecorder, nameof(audioRecorder));
        Ensure.ArgumentNotNull(pathProvider, nameof(pathProvider));
        Ensure.ArgumentNotNull(currentInterviewRepository, nameof(currentInterviewRepository));
        _audioRecorder = audioRecorder;
        _pathProvider = pathProvider;
        _currentInterviewRepository = currentInterviewRepository;
    }

    public void Execute(int position, int length, string argument)
    {
        var path = _pathProvider.GetPathForCapturedMediaFile(_currentInterviewRepository.SurveyId, _currentInterviewRepository.InterviewId,
            argument ?? position.ToString(System.Globalization.CultureInfo.InvariantCulture), "3gp");
        _audioRecorder.Start(path, 0, null);
    }

    public void UndoExecute(int position, int length, string action)
    {
        _audioRecorder.StopRecording();
    }
}
