/*
 * Contract for asynchronously fetching external data for a user query within a given interview
 * context, with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Interfaces;

namespace TordeRia.Nfield.InterviewEngine
{
	public interface IExternalDataAccessor
	{
		Task<IExternalData> GetDataAsync(IInterviewContext interviewContext, string userQuery, CancellationToken cancellationToken);
	}
}
