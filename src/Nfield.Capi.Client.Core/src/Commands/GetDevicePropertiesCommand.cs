/*
 * Collects display, build and locale information from the injected device information service into
 * a flat JSON object and returns it as the command result.
 */
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;
using TordeRia;
using Nfield.Capi.Client.Core.FormsInterfaces;

namespace Nfield.Capi.Client.Core.Commands
{
	[CommandDefinition("GetDeviceProperties")]
	public class GetDevicePropertiesCommand : CommandWithoutParametersBase
	{
		private readonly IDeviceInformation _deviceInformation;

		public GetDevicePropertiesCommand(IDeviceInformation deviceInformation)
		{
			Ensure.ArgumentNotNull(deviceInformation, nameof(deviceInformation));

			_deviceInformation = deviceInformation;
		}

		protected override void Execute(Action<CommandResult> onComplete)
		{
			Ensure.ArgumentNotNull(onComplete, nameof(onComplete));

			// There is no try/catch here, so an exception thrown while reading any property
			// escapes Execute rather than producing an Error result.
			onComplete(new CommandResult<JObject>(GetDeviceProperties()));
		}

		/// <summary>
		/// Being public, this method lets callers build the same JSON without going through the
		/// command pipeline. Each call reads every property fresh, so the values reflect the device
		/// at that moment. The build version is formatted with the invariant culture, so its text
		/// does not vary with the device locale.
		/// </summary>
		public JObject GetDeviceProperties()
		{
			return new JObject
			{
				["AndroidRelease"] = _deviceInformation.OsVersionName,
				["AndroidSdk"] = _deviceInformation.EnvironmentInfo.OsBuildVersion.ToString(CultureInfo.InvariantCulture),
				["Brand"] = _deviceInformation.EnvironmentInfo.DeviceBrand,
				["Device"] = _deviceInformation.DeviceName,
				["Manufacturer"] = _deviceInformation.Manufacturer,
				["Model"] = _deviceInformation.DeviceModel,
				["Product"] = _deviceInformation.EnvironmentInfo.DeviceProductName,
				["Country"] = _deviceInformation.EnvironmentInfo.CurrentCountry,
				["Language"] = _deviceInformation.EnvironmentInfo.CurrentLanguage,
				["Orientation"] = _deviceInformation.DisplayOrientation,
				["Density"] = _deviceInformation.DisplayDensity,
				["DensityDpi"] = _deviceInformation.DisplayDpi(),
				["Height"] = _deviceInformation.DisplayHeight,
				["Width"] = _deviceInformation.DisplayWidth,	
				["UserAgent"] = _deviceInformation.EnvironmentInfo.DeviceHttpUserAgent				
			};
		}
	}
}
