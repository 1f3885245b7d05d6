// Stand-in for Prism (MVVM framework): IPageDialogService, alerts and action sheets shown through the
// current page's Page.DisplayAlert/DisplayActionSheet (which the device answers).
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.Services
{
    /// <summary>
    /// Alerts and action sheets on the page on screen.
    /// </summary>
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);

        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);

        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);
    }

    internal sealed class PageDialogService : IPageDialogService
    {
        public Task DisplayAlertAsync(string title, string message, string cancelButton) => Page.DisplayAlert(title, message, cancelButton);

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton) => Page.DisplayAlert(title, message, acceptButton, cancelButton);

        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons) => Page.DisplayActionSheet(title, cancelButton, destroyButton, otherButtons);

        static Page Page => PrismApplication.CurrentPage ?? throw new InvalidOperationException("There is no page on screen to show a dialog on.");
    }
}
