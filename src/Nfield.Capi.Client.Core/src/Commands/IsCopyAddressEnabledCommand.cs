/*
 * Reports whether the copy-address setting is on. It reads the setting as a boolean from the
 * settings manager and returns it synchronously as the result payload, with no state kept between
 * calls.
 */
using System;
using TordeRia;
using Nfield.Capi.Client.Core.FormsInterfaces;

namespace Nfield.Capi.Client.Core.Commands
{
	[CommandDefinition("IsCopyAddressEnabled")]
	public class IsCopyAddressEnabledCommand : CommandWithoutParametersBase
	{
		private readonly ISettingsManager _settingsManager;

		public IsCopyAddressEnabledCommand(ISettingsManager settingsManager)
		{
			Ensure.ArgumentNotNull(settingsManager, "settingsManager");

			this._settingsManager = settingsManager;
		}

		protected override void Execute(Action<CommandResult> onComplete)
		{
			Ensure.ArgumentNotNull(onComplete, "onComplete");

			onComplete.Invoke(new CommandResult<bool>(_settingsManager.GetBool(SettingKey.CopyAddress)));
		}
	}
}
