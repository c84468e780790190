#region Using Directives

#endregion

namespace TordeRia.Nfield
{
  /// <summary>
  /// This request names the survey whose artefacts are to be deleted. It needs both ids, because a
  /// survey is identified inside its domain.
  /// </summary>
  public class DeleteSurveyArtefactsRequest
  {
    /// <summary>
    /// Gets or sets that domain that the survey belongs to.
    /// </summary>
    public string DomainId { get; set; }

    /// <summary>
    /// Gets or sets the id of the survey in question.
    /// </summary>
    public string SurveyId { get; set; }
  }
}
