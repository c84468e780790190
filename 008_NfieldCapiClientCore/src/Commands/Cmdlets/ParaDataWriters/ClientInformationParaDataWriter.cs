/*
 * Records device and application details as one para data line per interview. The writer is
 * registered as one of several IParaDataWriter bindings. WriteParaData packs the injected client
 * information into a JSON object and tags it 'ClientInformation'. It then passes the object to the
 * base class, which hands it to the para data repository under the given survey and interview ids.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets.ParaDataWriters
{
    using Newtonsoft.Json.Linq;

    using Nfield.Capi.Client.Core.Repositories;

    using TordeRia;
    using TordeRia.DependencyInjection;

    [Binding(typeof(IParaDataWriter), AllowMultipleBindings = true)]
    internal sealed class ClientInformationParaDataWriter : ParaDataWriterBase
    {
        private readonly IClientInformation _clientInformation;

        public ClientInformationParaDataWriter(IClientInformation clientInformation, ISurveyParaDataRepository paraDataRepository)
            : base(paraDataRepository)
        {
            Ensure.ArgumentNotNull(clientInformation, "clientInformation");

            this._clientInformation = clientInformation;
        }

        public override void WriteParaData(string surveyId, string interviewId)
        {
            var converted = ConvertClientInformation(this._clientInformation);
            this.WriteParaDataLine(surveyId, interviewId, "ClientInformation", converted);
        }

        private static JObject ConvertClientInformation(IClientInformation clientInformation)
        {
            Ensure.ArgumentNotNull(clientInformation, "clientInformation");
            // The four values are read afresh on each call and stored under these fixed camelCase
            // keys.
            return new JObject { { "version", clientInformation.Version }, { "deviceName", clientInformation.DeviceName }, { "manufacturer", clientInformation.Manufacturer }, { "operatingSystemVersion", clientInformation.OperatingSystemVersion } };
        }
    }
}
