/*
 * Forwards a navigation request to the navigation provider, passing the page, page parameters,
 * survey id and root-page flag through unchanged. Only null checks are applied, and onComplete is
 * not invoked in this class.
 */
using System;
using TordeRia;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Providers;

namespace Nfield.Capi.Client.Core.Commands
{
	[CommandDefinition("NavigateToPage")]
	public class NavigateToPageCommand : CommandBase<NavigateToPageCommandParameter>
	{
		#region Fields

		private readonly INavigationProvider _navigationProvider;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor for creating from container.
		/// </summary>
		public NavigateToPageCommand(INavigationProvider navigationProvider)
		{
			Ensure.ArgumentNotNull(navigationProvider, "navigationProvider");

			_navigationProvider = navigationProvider;
		}

		#endregion

		#region Methods

		protected override void Execute(NavigateToPageCommandParameter parameter, Action<CommandResult> onComplete)
		{
			Ensure.ArgumentNotNull(parameter, "parameter");
			Ensure.ArgumentNotNull(onComplete, "onComplete");

			_navigationProvider.GoToUrl(parameter.Page, parameter.Parameters, parameter.SurveyId, parameter.IsRootPage);
		}

		#endregion
	}
}
