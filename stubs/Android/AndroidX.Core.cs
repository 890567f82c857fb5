// Stands in for AndroidX.Core (Xamarin.AndroidX.Core): the permission checks and requests, answered by the phone.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.StandIn;

namespace AndroidX.Core.Content
{
    public static partial class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => Phone.Current.CheckPermission(permission);
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            Phone.Current.RequestPermissions(activity, permissions, requestCode);
    }
}
