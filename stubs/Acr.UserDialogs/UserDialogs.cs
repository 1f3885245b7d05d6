// Stand-in for Acr.UserDialogs (the device's dialogs): loading and progress dialogs are shown on the
// device's screen log (`loading: <title>` / `loading: hidden`, `progress: <title> <n>%` / `progress: hidden`).
using System;

namespace Acr.UserDialogs
{
    /// <summary>
    /// How the dialog masks the screen behind it; the app passes only null (nothing is drawn here).
    /// </summary>
    public enum MaskType
    {
    }

    /// <summary>
    /// Settings of a progress dialog; only the title is shown (the device's log has no cancel button).
    /// </summary>
    public class ProgressDialogConfig
    {
        public string Title { get; set; }
        public string CancelText { get; set; }
        public bool IsDeterministic { get; set; }
        public Action OnCancel { get; set; }
    }

    /// <summary>
    /// A progress dialog that can be shown, updated and hidden.
    /// </summary>
    public interface IProgressDialog
    {
        int PercentComplete { get; set; }
        void Show();
        void Hide();
    }

    /// <summary>
    /// The dialogs the app shows.
    /// </summary>
    public interface IUserDialogs
    {
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        IProgressDialog Progress(ProgressDialogConfig config);
        IProgressDialog Progress(string title, Action onCancel, string cancelText, bool show);
    }

    /// <summary>
    /// Entry point: UserDialogs.Instance.
    /// </summary>
    public class UserDialogs : IUserDialogs
    {
        static readonly object _lock = new object();
        ProgressDialog _loading;

        public static IUserDialogs Instance { get; } = new UserDialogs();

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            lock (_lock)
            {
                _loading?.Hide();
                _loading = new ProgressDialog(title, "loading");
                _loading.Show();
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
            var dialog = new ProgressDialog(config?.Title, "progress");
            dialog.Show();
            return dialog;
        }

        public IProgressDialog Progress(string title, Action onCancel, string cancelText, bool show)
        {
            var dialog = new ProgressDialog(title, "progress");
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
            readonly string _title;
            readonly string _kind;
            int _percent;

            public ProgressDialog(string title, string kind)
            {
                _title = title ?? "Loading";
                _kind = kind;
            }

            bool IsShowing { get; set; }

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

            void Write()
            {
                Console.WriteLine(_kind == "loading" ? $"loading: {_title}" : $"progress: {_title} {_percent}%");
            }
        }
    }
}
