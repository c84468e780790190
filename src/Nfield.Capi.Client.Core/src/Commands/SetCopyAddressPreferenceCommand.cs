/*
 * Stores the parameter's ShouldCopyAddress flag as the boolean CopyAddress setting, then reports
 * success through the completion callback.
 */
using System;
using TordeRia;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.FormsInterfaces;

namespace Nfield.Capi.Client.Core.Commands
{
	/// <summary>
	/// Stores the CopyAddress preference.
	/// </summary>
	[CommandDefinition("SetCopyAddressPreference")]
	public class SetCopyAddressPreferenceCommand : CommandBase<SetCopyAddressPreferenceCommandParameter>
	{
		private readonly ISettingsManager _settingsManager;

		public SetCopyAddressPreferenceCommand(ISettingsManager settingsManager)
		{
			Ensure.ArgumentNotNull(settingsManager, "settingsManager");

			this._settingsManager = settingsManager;
		}

		protected override void Execute(SetCopyAddressPreferenceCommandParameter parameter, Action<CommandResult> onComplete)
		{
			Ensure.ArgumentNotNull(parameter, "parameter");

			// The setting is written before onComplete runs, so a caller that reads CopyAddress
			// after receiving Ok sees the new value.
			_settingsManager.SetBool(SettingKey.CopyAddress, parameter.ShouldCopyAddress);
			onComplete(CommandResult.Ok);
		}
	}
}
