// Stand-in for the core Mono.Android types (Java.Lang.Object, Android.Content.Context/ContextWrapper,
// Android.App.Activity/Application, Android.Runtime.ResourceIdManager): only what Calrira calls.
// Every class is partial so the rest of the Android stand-in can add members in other files.
namespace Java.Lang
{
    public partial class Object
    {
        public Object() { }
    }
}

namespace Android.Content
{
    public partial class Context : Java.Lang.Object
    {
        public Context() { }
    }

    public partial class ContextWrapper : Context
    {
        public ContextWrapper() { }
    }
}

namespace Android.App
{
    public partial class Activity : Android.Content.ContextWrapper
    {
        public Activity() { }
    }

    public partial class Application : Android.Content.ContextWrapper
    {
        public Application() { }

        // The application context; the running application sets it.
        public static Android.Content.Context Context { get; set; }
    }
}

namespace Android.Runtime
{
    public partial class ResourceIdManager
    {
        // Resource ids are plain constants here: there is nothing to update.
        public static void UpdateIdValues() { }
    }
}
