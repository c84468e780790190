/*
 * Result of an external data query: an error code and the returned rows.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.Interfaces
{
	public interface IExternalData
	{
		int ErrorCode { get; set; }
		IEnumerable<ExternalDataRow> Data { get; set; }
	}
}
