using System;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.CommandParameters;

namespace Nfield.Capi.Client.Core.Actions
{
  /// <summary>
  /// Deletes the temporary data of the interview in progress for the given start context.
  /// </summary>
  public interface IDiscardOngoingInterviewDataAction
  {
    Task<bool> ExecuteAsync(IInterviewStartContext interviewContext);

    void Execute(IInterviewStartContext interviewContext, Action<bool> callback);
  }
}
