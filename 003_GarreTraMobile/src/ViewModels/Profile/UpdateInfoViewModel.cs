/*
 * Backs the edit-profile form: on navigation it loads the country list and then the profile, in
 * that order, because the profile's CountryId is resolved against Countries to set
 * SelectedNationality. Changing the picture is a multi-step flow: a photo is picked, its local
 * path is shown at once, a signed upload URL is requested for that file name, and the file service
 * uploads in the background and reports back through events. Those event handlers compare the
 * event sender with the current ProfilePicture, so only the upload of the picture still on screen
 * can replace it with its download URL or show its error. SaveCommand sends the edited fields,
 * stores the returned name and picture in Settings and goes back.
 */
using Acr.UserDialogs;
using AsyncAwaitBestPractices.MVVM;
using GarreTra.Mobile.Helpers;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Resources;
using GarreTra.Mobile.Services.APIServices.Interfaces;
using GarreTra.Mobile.Services.FileUpload;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GarreTra.Mobile.ViewModels.Profile
{
    public class UpdateInfoViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private IMyProfileService _myProfileService;
        private IAccountService _accountService;
        private IPageDialogService _pageDialogService;
        private IImagePicker _imagePicker;
        private IFileService _fileService;
        private readonly IUserDialogs _userDialogs;

        /// <summary>
        /// DOB and MaxDate start on the same date, so the date picker opens on the latest allowed
        /// date until the loaded profile overwrites DOB.
        /// </summary>
        public UpdateInfoViewModel(INavigationService navigationService, IMyProfileService myProfileService, IPageDialogService pageDialogService, IAccountService accountService, IImagePicker imagePicker, IFileService fileService, IUserDialogs userDialogs)
        {
            _navigationService = navigationService;
            _myProfileService = myProfileService;
            _accountService = accountService;
            _pageDialogService = pageDialogService;
            _imagePicker = imagePicker;
            _fileService = fileService;
            _userDialogs = userDialogs;
            DOB = new DateTime(year: 2007, month: 12, day: 31);
            MaxDate = new DateTime(year: 2007, month: 12, day: 31);
            LoadDataCommand = new AsyncCommand(LoadData);
        }
        public IAsyncCommand LoadDataCommand { get; }

        private string email;
        public string Email
        {
            get => email;
            set => SetProperty(ref email, value);
        }

        private string username;
        public string Username
        {
            get => username;
            set => SetProperty(ref username, value);
        }

        private string profilePicture;
        public string ProfilePicture
        {
            get => profilePicture;
            set => SetProperty(ref profilePicture, value);
        }
        private string name;
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }
        private DateTime dob;
        public DateTime DOB
        {
            get => dob;
            set => SetProperty(ref dob, value);
        }
        private string mobile;
        public string Mobile
        {
            get => mobile;
            set => SetProperty(ref mobile, value);
        }
        private string nationality;
        public string Nationality
        {
            get => nationality;
            set => SetProperty(ref nationality, value);
        }

        private DateTime maxDate;
        public DateTime MaxDate
        {
            get => maxDate;
            set => SetProperty(ref maxDate, value);
        }

        private IEnumerable<CountryModel> countries;
        public IEnumerable<CountryModel> Countries
        {
            get => countries;
            set => SetProperty(ref countries, value);
        }

        private CountryModel selectedNationality;
        public CountryModel SelectedNationality
        {
            get => selectedNationality;
            // Null is ignored, so a failed country lookup in MyProfile, or a picker clearing its
            // selection, keeps the previous nationality.
            set { if (value != null) SetProperty(ref selectedNationality, value); }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            LoadDataCommand.Execute(null);
        }
        /// <summary>
        /// Countries must be loaded before MyProfile runs; if the order were swapped, Countries
        /// would be null, the lookup would yield null, and the setter would drop it, leaving no
        /// nationality selected.
        /// </summary>
        async Task LoadData()
        {
            await GetCountries();
            await MyProfile();
            return;
        }

        public DelegateCommand BackCommand => new DelegateCommand(async () =>
        {
            await _navigationService.GoBackAsync();
        });

        public DelegateCommand ChangePictureCommand => new DelegateCommand(async () =>
        {
            // Only a result with Data and a StatusCode of "100" goes on; any other outcome of the
            // picker ends the command silently.
            var image = await _imagePicker.GetAPhotoAsync(null);
            if (image.Data != null && image.StatusCode == "100")
            {
                _userDialogs.ShowLoading();

                // This placeholder is replaced by the signed-URL model below; the completion
                // lambda captures the variable, so it reads the replaced model when it runs.
                FileModel upload = new FileModel();
                // The local path is shown straight away and also serves as the key that the upload
                // events are matched against through their sender.
                ProfilePicture = image.Data.Path;
                RaisePropertyChanged("ProfilePicture");

                if (!string.IsNullOrWhiteSpace(image.Data.Path))
                {
                    // Only the file name, not the full path, is sent when asking for the signed
                    // URL.
                    var (baseModel, message) = await new HttpTaskHandler().SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry, true, false)).Process(() => _fileService.GetCdnSignedUrl(Path.GetFileName(image.Data.Path)));

                    Response = message;
                    if (baseModel?.Data != null)
                    {
                        upload = baseModel.Data;
                        // The previous picture's handlers are replaced by this one's, which are
                        // attached before the upload starts.
                        _fileService.UploadDataCompleted -= uploadCompleted;
                        _fileService.UploadProgressChanged -= uploadProgressChanged;
                        _fileService.UploadError -= _fileService_UploadError;
                        // The handler treats the sender as the local path of the finished upload.
                        // Example: if photo A is picked and then photo B before A finishes,
                        // ProfilePicture holds B's path, so A's completion is ignored and only B's
                        // completion swaps in B's download URL and hides the loading dialog.
                        _fileService.UploadDataCompleted += uploadCompleted = (sender, e) => {
                            var s = sender as string;
                            if (ProfilePicture == s)
                            {
                                ProfilePicture = upload.DownloadUrl.AbsoluteUri;
                                RaisePropertyChanged("ProfilePicture");
                                _userDialogs.HideLoading();
                            }
                        };
                        _fileService.UploadProgressChanged += uploadProgressChanged = (sender, e) => {
                            var s = sender as string;
                            if (ProfilePicture == s)
                            {
                            }
                        };
                        _fileService.UploadError += _fileService_UploadError;
                        // The upload is not awaited; its outcome arrives only through the three
                        // events wired above.
                        _fileService.UploadFile(upload.Url.AbsoluteUri, image.Data.Path, upload.Headers);
                    }

                    else
                    {
                        // When no signed URL is returned, the loading dialog is hidden here
                        // because no upload event will follow; the picture stays on the local
                        // path.
                        _userDialogs.HideLoading();
                        if (baseModel != null)
                            await _pageDialogService.DisplayAlertAsync(AppResources.error, baseModel.Message, AppResources.ok);
                    }
                }
            }
        });

        /// <summary>
        /// The lambdas are kept in fields so that the next picture change can unsubscribe exactly
        /// these delegates before attaching new ones.
        /// </summary>
        EventHandler<System.Net.UploadDataCompletedEventArgs> uploadCompleted;
        EventHandler<System.Net.UploadProgressChangedEventArgs> uploadProgressChanged;

        /// <summary>
        /// Errors from an upload whose path no longer matches ProfilePicture are ignored; the alert
        /// call is not awaited, as this is a plain event handler.
        /// </summary>
        private void _fileService_UploadError(object sender, UploadErrorEventArgs e)
        {
            var s = sender as string;
            if (ProfilePicture == s)
            {
                _userDialogs.HideLoading();
                _pageDialogService.DisplayAlertAsync(AppResources.error, e.LocalizedMessage, AppResources.ok);
            }
        }

        public DelegateCommand ClearDateCommand => new DelegateCommand(() =>
        {
            // Resets to the latest date the picker allows, the default set in the constructor.
            DOB = MaxDate;
        });

        /// <summary>
        /// The request is built from whatever the form holds at the moment; CountryId is null when
        /// no nationality is selected, and Email and Username are not sent. On success, the name
        /// and picture stored in Settings come from the server's reply, not from the form.
        /// </summary>
        public DelegateCommand SaveCommand => new DelegateCommand(async () =>
        {
            var profile = new ProfileModel { Name = Name, Mobile = Mobile, Dob = DOB, ProfilePicture = ProfilePicture, CountryId = SelectedNationality?.Id };

            var (baseModel, message) = await new HttpTaskHandler().SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry, false)).Process(() => _myProfileService.UpdateProfileInfo(profile));

            Response = message;

            if (baseModel?.Data != null)
            {
                await _pageDialogService.DisplayAlertAsync(AppResources.successful, "Profile Data updated!", AppResources.ok);
                Helpers.Settings.UserProfileName = baseModel.Data.Name;
                Helpers.Settings.UserProfilePicture = baseModel.Data.ProfilePicture;
                await _navigationService.GoBackAsync();

            }
            else
            {
                if (baseModel != null)
                    await _pageDialogService.DisplayAlertAsync(AppResources.error, baseModel.Message, AppResources.ok);
            }
        });

        /// <summary>
        /// Every field is overwritten from the server, including DOB, so the constructor's default
        /// date shows only until this load succeeds or when it fails.
        /// </summary>
        public async Task MyProfile()
        {
            var (baseModel, message) = await new HttpTaskHandler().SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry, false)).Process(() => _myProfileService.MyProfile());

            Response = message;

            if (baseModel?.Data != null)
            {
                var p = baseModel.Data;
                Name = p.Name;
                DOB = p.Dob;
                // With Countries null or no matching Id this yields null, which the
                // SelectedNationality setter ignores.
                SelectedNationality = Countries?.Where(x => x.Id == p.CountryId).FirstOrDefault();
                Email = p.Email;
                Username = p.Username;
                Mobile = p.Mobile;
                ProfilePicture = p.ProfilePicture;
            }
            else
            {
                if (baseModel != null)
                    await _pageDialogService.DisplayAlertAsync(AppResources.error, baseModel.Message, AppResources.ok);
            }
        }


        /// <summary>
        /// On failure Countries stays as it was, which is null on the first load, so the
        /// nationality lookup in MyProfile then finds nothing.
        /// </summary>
        public async Task GetCountries()
        {
            var (baseModel, message) = await new HttpTaskHandler().SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry, false)).Process(() => _accountService.ListCountries());

            Response = message;

            if (baseModel?.Data != null)
            {
                Countries = baseModel.Data;
            }
            else
            {
                if (baseModel != null)
                    await _pageDialogService.DisplayAlertAsync(AppResources.error, baseModel.Message, AppResources.ok);
            }
        }
    }
}
