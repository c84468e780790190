/*
 * Records the device the interview ran on as one paradata line. Each WriteParaData call reads the
 * app version, device name, manufacturer and operating system version from the injected device
 * information. It puts them into a fresh JSON object and passes it to the base class's
 * WriteParaDataLine under the "ClientInformation" label.
 */
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets.ParaDataWriters
{
    /// <summary>
    /// Registered as one of several possible IParaDataWriter bindings, so it can run beside other
    /// writers such as the quota writer.
    /// </summary>
    [Binding(typeof(IParaDataWriter), AllowMultipleBindings = true)]
    internal sealed class ClientInformationParaDataWriter : ParaDataWriterBase
    {
        private readonly IDeviceInformation _deviceInformation;

        public ClientInformationParaDataWriter(IDeviceInformation deviceInformation, ISurveyParaDataRepository paraDataRepository)
            : base(paraDataRepository)
        {
            Ensure.ArgumentNotNull(deviceInformation, nameof(deviceInformation));
            _deviceInformation = deviceInformation;
        }

        public override void WriteParaData(string surveyId, string interviewId)
        {
            JObject clientInformation = ConvertClientInformation();

            WriteParaDataLine(surveyId, interviewId, "ClientInformation", clientInformation);
        }

        /// <summary>
        /// The values are read on every call rather than cached, so each line shows the device
        /// state when it was written.
        /// </summary>
        private JObject ConvertClientInformation()
        {
            return new JObject
            {
                ["version"] = _deviceInformation.AppVersionName,
                ["deviceName"] = _deviceInformation.DeviceName,
                ["manufacturer"] = _deviceInformation.Manufacturer,
                ["operatingSystemVersion"] = _deviceInformation.EnvironmentInfo.OperatingSystemVersion
            };
        }
    }
}
