/*
 * Reports the device's default Java locale string and the free bytes on external storage, through
 * one shared instance.
 */
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core
{
    [Binding (typeof (IAndroidDeviceSettings), Behavior = BindingBehavior.Singleton)]
    public class AndroidDeviceSettings : IAndroidDeviceSettings
    {
        public string CurrentAndroidDeviceLocale
        {
            get { return global::Java.Util.Locale.Default.ToString(); }
        }

        public long AvailableStorageSpace
        {
            get
            {
                long space;
                // The using block disposes the StatFs once the sizes are read.
                using (var stat = new global::Android.OS.StatFs(global::Android.OS.Environment.ExternalStorageDirectory.Path))
                {
                    // From API level 18, the Long getters return 64-bit counts. Before that, each
                    // int count is cast to long before multiplying, so 1,000,000 blocks of 4096
                    // bytes gives 4,096,000,000 rather than wrapping past the int maximum.
                    if ((int)global::Android.OS.Build.VERSION.SdkInt >= 18)
                    {
                        space = stat.AvailableBlocksLong * stat.BlockSizeLong;
                    }
                    else
                    {
                        space = (long)stat.AvailableBlocks * (long)stat.BlockSize;
                    }
                }
                return space;
            }
        }
    }
}
