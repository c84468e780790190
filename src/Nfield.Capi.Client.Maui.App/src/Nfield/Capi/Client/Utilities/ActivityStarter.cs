/*
 * Starts an Android activity of the given type so that it reports back a result, copying
 * caller-supplied extras into the launching intent.
 */
using Android.Content;
using Nfield.Capi.Client.Core.FormsInterfaces;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Utilities
{
    [Binding(typeof(IActivityStarter), Behavior = BindingBehavior.Singleton)]
    public class ActivityStarter : IActivityStarter
    {
        public void StartActivity(Type type, IDictionary<string, object> extras, int requestCode)
        {
            // The intent is disposed once the launch call returns.
            using (var intent = new Intent(Android.App.Application.Context, type))
            {
                if (extras != null)
                {
                    foreach (var key in extras.Keys)
                    {
                        var value = extras[key];

                        // Only int, double and bool keep their type; every other value, such as a
                        // long or float, is sent as its ToString text, and a null value is stored
                        // as a null string.
                        switch (value)
                        {
                            case int intValue:
                                intent.PutExtra(key, intValue);
                                break;
                            case double doubleValue:
                                intent.PutExtra(key, doubleValue);
                                break;
                            case bool boolValue:
                                intent.PutExtra(key, boolValue);
                                break;
                            default:
                                intent.PutExtra(key, value?.ToString());
                                break;
                        }
                    }
                }
                // The result comes back to the current activity's OnActivityResult, tagged with
                // requestCode.
                MauiMainApplication.CurrentActivity.StartActivityForResult(intent, requestCode);
            }
        }
    }
}
