// Stand-in for Plugin.PushNotification (the push service): RegisterForPushNotifications issues this
// device's token (a random id kept in the device's data folder), and opening a notification raises
// OnNotificationOpened. Device hook: DevicePush.Open(data) (the device's `notify` command).
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Essentials;

namespace Plugin.PushNotification
{
    public static class CrossPushNotification
    {
        static readonly Lazy<IPushNotification> _current = new Lazy<IPushNotification>(() => new DevicePushNotification());

        public static IPushNotification Current => _current.Value;
    }

    public interface IPushNotification
    {
        /// <summary>
        /// This device's token; empty until RegisterForPushNotifications has issued it.
        /// </summary>
        string Token { get; }

        void RegisterForPushNotifications();

        event EventHandler<PushNotificationResponseEventArgs> OnNotificationOpened;
    }

    public class PushNotificationResponseEventArgs : EventArgs
    {
        public PushNotificationResponseEventArgs(IDictionary<string, object> data)
        {
            Data = data ?? new Dictionary<string, object>();
        }

        public IDictionary<string, object> Data { get; }
    }

    /// <summary>
    /// Device hook: the user opens a push notification carrying this data.
    /// </summary>
    public static class DevicePush
    {
        public static void Open(IDictionary<string, object> data)
        {
            ((DevicePushNotification)CrossPushNotification.Current).RaiseOpened(data);
        }
    }

    internal sealed class DevicePushNotification : IPushNotification
    {
        static readonly object _gate = new object();

        public event EventHandler<PushNotificationResponseEventArgs> OnNotificationOpened;

        static string TokenFile => Path.Combine(DeviceState.DataFolder, "push-token");

        public string Token
        {
            get
            {
                lock (_gate)
                {
                    return File.Exists(TokenFile) ? File.ReadAllText(TokenFile).Trim() : string.Empty;
                }
            }
        }

        public void RegisterForPushNotifications()
        {
            lock (_gate)
            {
                if (!File.Exists(TokenFile))
                {
                    File.WriteAllText(TokenFile, Guid.NewGuid().ToString("N"));
                }
            }
        }

        internal void RaiseOpened(IDictionary<string, object> data)
        {
            OnNotificationOpened?.Invoke(this, new PushNotificationResponseEventArgs(data));
        }
    }
}
