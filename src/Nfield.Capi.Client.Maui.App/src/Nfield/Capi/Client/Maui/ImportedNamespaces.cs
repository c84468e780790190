// Namespaces the app's files import where no type of this program lives (left from older
// layouts of the code). Declaring them lets those using directives stand as written.
namespace Nfield.Api.ViewModels { }
namespace Nfield.Capi.Client.Core.Business.Exceptions { }
namespace Nfield.Capi.Client.Core.ClientData.Interviews { }
namespace Nfield.Capi.Client.Core.Monitoring.DataContracts { }
namespace Nfield.Capi.Client.Core.Services { }
namespace Nfield.Capi.Client.Core.Session { }
namespace Nfield.Capi.Client.Core.ViewModels { }
namespace Nfield.Capi.Client.Maui.ClientData { }
namespace Nfield.Capi.Client.Maui.Controls { }
namespace Nfield.Capi.Client.Maui.Events { }
namespace Nfield.Capi.Client.Maui.Services { }
namespace Nfield.Capi.Client.Maui.UI.Models { }
namespace Nfield.Capi.Client.Maui.Utilities { }
namespace Nfield.Capi.Client.Maui.ViewModels.ListItems { }
namespace Nfield.Capi.Client.UI.Pages { }
namespace Nfield.Constants.Shared { }
