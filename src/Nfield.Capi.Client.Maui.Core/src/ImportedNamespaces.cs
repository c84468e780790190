// A namespace a file of this assembly imports where no type of this program lives. Declaring it
// lets the using directive stand as written.
namespace Nfield.Capi.Client.Core.Logic.Services.TrackingService { }
