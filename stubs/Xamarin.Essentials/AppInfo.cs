// The device's platform part of Xamarin.Essentials: the app's version, as the device reports it.
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string VersionString => Application.Current?.GetType().Assembly.GetName().Version.ToString();
    }
}
