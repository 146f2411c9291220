// Stands in for Xamarin.Essentials.AppInfo: the app's name and version, read from the app's assembly
// (the assembly of the activity given to Platform.Init, else the entry assembly) and the Android context.
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        static Assembly AppAssembly => Platform.CurrentActivity?.GetType().Assembly ?? Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly;

        public static string PackageName => Platform.AppContext?.PackageName ?? AppAssembly.GetName().Name;

        public static string VersionString
        {
            get
            {
                var informational = AppAssembly.GetCustomAttributes<AssemblyInformationalVersionAttribute>().FirstOrDefault()?.InformationalVersion;
                return informational != null ? informational.Split('+')[0] : AppAssembly.GetName().Version.ToString(3);
            }
        }

        public static string BuildString => AppAssembly.GetName().Version.Revision.ToString();
    }
}
