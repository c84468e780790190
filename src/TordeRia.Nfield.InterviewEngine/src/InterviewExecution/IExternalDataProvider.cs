/*
 * Per-execution access to external data. It fetches query results, exposes the recorded history of
 * fetches, and steps back one fetch when a change is undone.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
	interface IExternalDataProvider
	{
		Task<ExternalData> GetDataAsync(string userQuery, CancellationToken cancellationToken);
		IEnumerable<ExternalData> History { get; set; }
		void UndoChange();
	}
}
