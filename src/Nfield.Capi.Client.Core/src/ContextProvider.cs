/*
 * Holds the current page parameters as JSON, handing out a fresh empty object whenever none are
 * set.
 */
using Nfield.Capi.Client.Core.Providers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core
{
	public class ContextProvider: IContextProvider
	{
		private JObject _currentPageParameters;
		public JObject CurrentPageParameters
		{
			get => _currentPageParameters ?? new JObject();
			set => _currentPageParameters = value;
		}
	}
}
