// Stand-in for Acr.UserDialogs (the device's dialogs): loading and progress dialogs are shown on the
// device's screen log (`loading: <title>` / `loading: hidden`, `progress: <title> <n>%` / `progress: hidden`).
using System;

namespace Acr.UserDialogs
{
    /// <summary>
    /// How the dialog masks the screen behind it (nothing is drawn here).
    /// </summary>
    public enum MaskType
    {
        None,
        Clear,
        Black,
        Gradient
    }

    /// <summary>
    /// Settings of a progress dialog.
    /// </summary>
    public class ProgressDialogConfig
    {
        public string Title { get; set; }
        public string CancelText { get; set; }
        public bool IsDeterministic { get; set; }
        public Action OnCancel { get; set; }
        public MaskType? MaskType { get; set; }
    }

    /// <summary>
    /// A progress dialog that can be shown, updated and hidden.
    /// </summary>
    public interface IProgressDialog : IDisposable
    {
        int PercentComplete { get; set; }
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    /// <summary>
    /// The dialogs the app shows.
    /// </summary>
    public interface IUserDialogs
    {
        IDisposable ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        IProgressDialog Progress(ProgressDialogConfig config);
        IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
    }

    /// <summary>
    /// Entry point: UserDialogs.Instance.
    /// </summary>
    public class UserDialogs : IUserDialogs
    {
        static readonly object _lock = new object();
        ProgressDialog _loading;

        public static IUserDialogs Instance { get; set; } = new UserDialogs();

        public IDisposable ShowLoading(string title = null, MaskType? maskType = null)
        {
            lock (_lock)
            {
                _loading?.Hide();
                _loading = new ProgressDialog(new ProgressDialogConfig { Title = title, MaskType = maskType }, "loading");
                _loading.Show();
                return _loading;
            }
        }

        public void HideLoading()
        {
            lock (_lock)
            {
                _loading?.Hide();
                _loading = null;
            }
        }

        public IProgressDialog Progress(ProgressDialogConfig config)
        {
            var dialog = new ProgressDialog(config ?? new ProgressDialogConfig(), "progress");
            dialog.Show();
            return dialog;
        }

        public IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var config = new ProgressDialogConfig { Title = title, OnCancel = onCancel, CancelText = cancelText, IsDeterministic = true, MaskType = maskType };
            var dialog = new ProgressDialog(config, "progress");
            if (show)
            {
                dialog.Show();
            }
            return dialog;
        }

        /// <summary>
        /// One dialog on the screen log: `loading:` dialogs show their title, `progress:` dialogs their percentage.
        /// </summary>
        class ProgressDialog : IProgressDialog
        {
            readonly ProgressDialogConfig _config;
            readonly string _kind;
            int _percent;

            public ProgressDialog(ProgressDialogConfig config, string kind)
            {
                _config = config;
                _kind = kind;
            }

            public bool IsShowing { get; private set; }

            public int PercentComplete
            {
                get => _percent;
                set
                {
                    var percent = Math.Max(0, Math.Min(100, value));
                    if (percent == _percent)
                    {
                        return;
                    }
                    _percent = percent;
                    if (IsShowing)
                    {
                        Write();
                    }
                }
            }

            public void Show()
            {
                if (IsShowing)
                {
                    return;
                }
                IsShowing = true;
                Write();
            }

            public void Hide()
            {
                if (!IsShowing)
                {
                    return;
                }
                IsShowing = false;
                Console.WriteLine($"{_kind}: hidden");
            }

            public void Dispose() => Hide();

            void Write()
            {
                var title = _config.Title ?? "Loading";
                Console.WriteLine(_kind == "loading" ? $"loading: {title}" : $"progress: {title} {_percent}%");
            }
        }
    }
}
