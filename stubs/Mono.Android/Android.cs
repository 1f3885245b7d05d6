// Stand-in for Mono.Android (the Android API of the phone): the app model (Context, Activity with its
// [Activity] attribute, Bundle), the main-thread Looper, the native views the renderers touch (View,
// TextView, EditText with Background, Gravity and padding) and ResourceIdManager for Resource.Designer.cs.
// Device hook: Looper.MainLooper is the phone's main thread; the device runs it with Loop().
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.Content
{
    public class Context
    {
    }
}

namespace Android.OS
{
    /// <summary>
    /// Saved state handed to OnCreate; a fresh start passes null.
    /// </summary>
    public sealed class Bundle
    {
    }

    /// <summary>
    /// Device hook: the main-thread message loop. Posted work runs in order on the thread that called
    /// Loop(); it is also the SynchronizationContext of that thread, so awaits come back to it.
    /// </summary>
    public sealed class Looper : SynchronizationContext
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        Thread _thread;

        public static Looper MainLooper { get; } = new Looper();

        public bool IsCurrentThread => _thread == Thread.CurrentThread;

        /// <summary>
        /// Raised on the main thread after each message, as the device draws the screen after it.
        /// </summary>
        public event Action MessageHandled;

        public void Post(Action action) => _queue.Add(action);

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrentThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Post(() =>
                {
                    try { d(state); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
                if (error != null)
                {
                    throw error;
                }
            }
        }

        /// <summary>
        /// Runs the loop on the calling thread until Quit(). An exception thrown by a message is
        /// printed as the device shows a crash dialog, and the loop goes on.
        /// </summary>
        public void Loop()
        {
            _thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                    MessageHandled?.Invoke();
                }
                catch (Exception e)
                {
                    Console.WriteLine($"fatal: {e.GetType().FullName}: {e.Message}");
                }
            }
        }

        public void Quit() => _queue.CompleteAdding();
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.OS;

    /// <summary>
    /// Marks an activity; the launcher starts the one with MainLauncher = true.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }
    }
}

namespace Android.Graphics
{
}

namespace Android.Graphics.Drawables
{
    /// <summary>
    /// Something a view draws behind its content (the EditText underline is one).
    /// </summary>
    public class Drawable
    {
    }
}

namespace Android.Views
{
    using Android.Graphics.Drawables;

    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 1,
        Left = 3,
        Bottom = 80
    }

    public class View
    {
        public Drawable Background { get; set; }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }
    }
}

namespace Android.Widget
{
    using Android.Graphics.Drawables;
    using Android.Views;

    public class TextView : View
    {
        public GravityFlags Gravity { get; set; }
    }

    /// <summary>
    /// A text field as the Material theme draws it: an underline background and its inner padding.
    /// </summary>
    public class EditText : TextView
    {
        public EditText()
        {
            Background = new Drawable();
            SetPadding(12, 10, 12, 14);
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// Resource ids are final once the app is installed, so there is nothing to remap.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
