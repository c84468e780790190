namespace Nfield.Capi.Client.Core.FormsInterfaces
{
    /// <summary>
    /// Sensor is set to 4, so 2 and 3 are not members.
    /// </summary>
    public enum AllowedRequestedOrientations
    {
        /// <summary>Force landscape orientation.</summary>
        Landscape,
        /// <summary>Force portrait orientation.</summary>
        Portrait,
        /// <summary>Sensor driven orientation</summary>
        Sensor = 4
    }
}
