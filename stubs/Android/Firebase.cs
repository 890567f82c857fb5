// Stands in for Firebase (app and cloud messaging) and Google Play services: the phone's messaging hands out a token made
// once for the install, makes a new one when asked, and delivers pushed messages to the app's messaging service.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;

namespace Android.Gms.Tasks
{
    /// <summary>
    /// A Play services task, done when its .NET task is.
    /// </summary>
    public class Task : Java.Lang.Object
    {
        internal Task(System.Threading.Tasks.Task<Java.Lang.Object> work)
        {
            Work = work;
        }

        internal System.Threading.Tasks.Task<Java.Lang.Object> Work { get; }

        public bool IsComplete => Work.IsCompleted;
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static System.Threading.Tasks.Task<Java.Lang.Object> AsAsync(this Android.Gms.Tasks.Task task) => task.Work;

        public static async System.Threading.Tasks.Task<TResult> AsAsync<TResult>(this Android.Gms.Tasks.Task task) where TResult : Java.Lang.Object =>
            (TResult)await task.Work;
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// The phone has Play services installed.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        public bool IsUserResolvableError(int errorCode) => errorCode == ConnectionResult.ServiceMissing;
    }
}

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        private FirebaseApp()
        {
        }

        public static FirebaseApp InitializeApp(Context context)
        {
            if (Phone.Current.FirebaseApps.Count == 0)
            {
                Phone.Current.FirebaseApps.Add(new FirebaseApp());
            }

            return Phone.Current.FirebaseApps[0];
        }

        public static IList<FirebaseApp> GetApps(Context context) => Phone.Current.FirebaseApps.ToList();
    }
}

namespace Firebase.Messaging
{
    using Android.App;

    public class RemoteMessage : Java.Lang.Object
    {
        internal RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessaging : Java.Lang.Object
    {
        private FirebaseMessaging()
        {
        }

        public static FirebaseMessaging Instance => Phone.Current.FirebaseApps.Count == 0 ? null : Phone.Current.Messaging ?? (Phone.Current.Messaging = new FirebaseMessaging());

        public Android.Gms.Tasks.Task GetToken() =>
            new Android.Gms.Tasks.Task(System.Threading.Tasks.Task.Run(() => (Java.Lang.Object)new Java.Lang.JavaString(Phone.Current.PushToken)));

        /// <summary>
        /// The token is dropped; a new one is made and handed to the app's messaging service.
        /// </summary>
        public Android.Gms.Tasks.Task DeleteToken() =>
            new Android.Gms.Tasks.Task(System.Threading.Tasks.Task.Run(() =>
            {
                Phone.Current.NewPushToken();
                return (Java.Lang.Object)null;
            }));
    }

    /// <summary>
    /// The app's messaging service: messages arrive through HandleIntent, on a worker thread.
    /// </summary>
    public class FirebaseMessagingService : Service
    {
        internal const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";

        public virtual void HandleIntent(Intent intent)
        {
            var data = intent.Extras?.KeySet().ToDictionary(key => key, key => intent.Extras.GetString(key)) ?? new Dictionary<string, string>();
            OnMessageReceived(new RemoteMessage(data));
        }

        public virtual void OnNewToken(string token)
        {
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }
}
