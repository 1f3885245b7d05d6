/*
 * Second signup step: it collects name, username, email, mobile and an optional profile picture
 * into a SignUpModel seeded with step 1's DOB and nationality. Next validates the fields and
 * passes the model on to SignupStep3. The username check sets UserTaken and ShowTick, and Validate
 * reads UserTaken later. Picking a photo shows the local path at once, fetches a signed upload URL
 * and starts the upload. The completion handler swaps in the download URL only while the finished
 * file's path still matches ProfilePicture. The handlers are kept in fields so the next pick can
 * detach them.
 */
using Acr.UserDialogs;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Resources;
using GarreTra.Mobile.Services.APIServices.Interfaces;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Media.Abstractions;
using GarreTra.Mobile.Helpers;
using System.Reactive;
using GarreTra.Mobile.Services.FileUpload;
using System.Reactive.Linq;
using AsyncAwaitBestPractices.MVVM;
using AsyncAwaitBestPractices;

namespace GarreTra.Mobile.ViewModels.Onboarding
{
    public class SignupStep2ViewModel : ViewModelBase, IDisposable
    {
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        IAccountService _accountService;
        IImagePicker _imagePicker;
        IFileService _fileService;
        private readonly IUserDialogs _userDialogs;
        public SignupStep2ViewModel(INavigationService navigationService, IAccountService accountService, IPageDialogService pageDialogService
            ,IImagePicker imagePicker, IFileService fileService, IUserDialogs userDialogs)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _accountService = accountService;
            _imagePicker = imagePicker;
            _fileService = fileService;
            _userDialogs = userDialogs;
            // Created once per view model; OnNavigatedTo writes into this instance rather than
            // replacing it, and Next passes this same object on.
            UserData = new SignUpModel();
            
        }
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Returning from step 3 with Back keeps what was entered; only forward navigation
            // reads step 1's values.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
                return;
            if (parameters.ContainsKey("DOB"))
            {
                // An unboxing cast: a missing key is skipped, but a value that is not a DateTime
                // throws.
                UserData.Dob = (DateTime)parameters["DOB"];               
            }
            if (parameters.ContainsKey("Nationality"))
            {
                Nationality = (CountryModel)parameters["Nationality"];
                // Step 1 may pass no nationality; the country is then left unset.
                if (Nationality != null)
                    UserData.CountryId = Nationality.Id;
            }
        }
        private bool isValid;

        public bool IsValid
        {
            get { return isValid; }
            set { SetProperty(ref isValid, value); }
        }
        private CountryModel nationality;

        public CountryModel Nationality
        {
            get { return nationality; }
            set { SetProperty(ref nationality, value); }
        }
        /// <summary>
        /// Step 1's date goes to UserData.Dob, not to this property.
        /// </summary>
        private DateTime dob;

        public DateTime DOB
        {
            get { return dob; }
            set { SetProperty(ref dob, value); }
        }
        private string profilePicture;

        public string ProfilePicture
        {
            get { return profilePicture; }
            set { SetProperty(ref profilePicture, value); }
        }
        private string name;

        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }
        private string username;

        public string Username
        {
            get { return username; }
            set
            {
                // Clearing the field hides the tick but leaves UserTaken as it was, so a name last
                // reported taken stays flagged until the next check.
                if (string.IsNullOrWhiteSpace(value))
                    ShowTick = false;
                SetProperty(ref username, value);
            }
        }
        /// <summary>
        /// The command parameter is the text to check; CheckUsername uses that argument, not the
        /// Username property.
        /// </summary>
        public AsyncCommand<string> UsernameCheckCommand
        {
            get
            {
                return new AsyncCommand<string>(async (x) =>
                {
                    await CheckUsername(x);
                });
            }
        }
        
        private bool showTick;

        public bool ShowTick
        {
            get { return showTick; }
            set { SetProperty(ref showTick, value); }
        }
        /// <summary>
        /// Set only by CheckUsername. It starts false, so a username that was never checked passes
        /// Validate.
        /// </summary>
        bool UserTaken = false;
        private string email;

        public string Email
        {
            get { return email; }
            set { SetProperty(ref email, value); }
        }
        private string mobile;

        public string Mobile
        {
            get { return mobile; }
            set { SetProperty(ref mobile, value); }
        }

        private SignUpModel userData;

        public SignUpModel UserData
        {
            get { return userData; }
            set { SetProperty(ref userData, value); }
        }
        

        public DelegateCommand BackCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    await _navigationService.GoBackAsync();
                });
            }
        }
        public DelegateCommand ChangePictureCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    var image = await _imagePicker.GetAPhotoAsync();
                    // Any other outcome from the picker does nothing and shows no dialog.
                    if (image.Data != null && image.StatusCode == "100")
                    {
                        _userDialogs.ShowLoading();
                        FileModel upload = new FileModel();
                        // The local path serves as an immediate preview and as the key that
                        // matches later upload events to this pick.
                        ProfilePicture = image.Data.Path;
                        RaisePropertyChanged(nameof(ProfilePicture));
                        if (!string.IsNullOrWhiteSpace(image.Data.Path))
                        {
                            var (imageResult, response) = await new HttpTaskHandler()
                                .SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry, true, false))
                                .Process(() => _fileService.GetCdnSignedUrl(System.IO.Path.GetFileName(image.Data.Path)));
                            Response = response;                            
                            _userDialogs.HideLoading();
                            if (imageResult?.Data != null)
                            {                               
                                // The result gives the upload target (Url with Headers) and the
                                // DownloadUrl that replaces the local path once the upload is
                                // done.
                                upload = imageResult.Data;
                                // The previous pick's handlers are replaced by this pick's, which
                                // are attached before the upload starts.
                                _fileService.UploadDataCompleted -= uploadCompleted;
                                _fileService.UploadProgressChanged -= uploadProgressChanged;
                                _fileService.UploadError -= _fileService_UploadError;
                                // The handler captures this pick's upload. For example, pick A and
                                // then pick B before A finishes. A's handler is removed at 504,
                                // and when A completes, its sender is path A, which no longer
                                // equals ProfilePicture (path B), so the event is ignored.
                                _fileService.UploadDataCompleted += uploadCompleted = (sender, e) =>
                                {
                                    var x = sender as string;
                                    // Once this runs, ProfilePicture holds the download URL, so
                                    // further events for the same local path no longer match.
                                    if (ProfilePicture == x)
                                    {
                                        ProfilePicture = upload.DownloadUrl.AbsoluteUri;
                                        // Step 3 holds the same UserData when Next came first.
                                        UserData.ProfilePicture = ProfilePicture;
                                        RaisePropertyChanged(nameof(ProfilePicture));
                                        _userDialogs.HideLoading();
                                    }
                                };
                                // Matches progress events to the current pick but takes no action
                                // on them.
                                _fileService.UploadProgressChanged += uploadProgressChanged = (sender, e) =>
                                {
                                    var x = sender as string;
                                    if (ProfilePicture == x)
                                    {
                                        
                                    }
                                };
                                _fileService.UploadError += _fileService_UploadError;
                                // UploadFile is not awaited; the result arrives only through the
                                // three handlers attached above.
                                _fileService.UploadFile(upload.Url.AbsoluteUri, image.Data.Path, upload.Headers);
                            }
                            else if (imageResult != null)
                                await _pageDialogService.DisplayAlertAsync(AppResources.error, imageResult.Message, AppResources.ok);
                        }
                    }
                });
            }
        }
        /// <summary>
        /// These hold the last attached lambdas so the next pick can remove them with -=. On the
        /// first pick they are null, and removing null is a no-op.
        /// </summary>
        EventHandler<System.Net.UploadDataCompletedEventArgs> uploadCompleted;
        EventHandler<System.Net.UploadProgressChangedEventArgs> uploadProgressChanged;

        /// <summary>
        /// Shows an error only for the current pick; errors from a replaced pick are ignored. The
        /// alert task is not awaited.
        /// </summary>
        private void _fileService_UploadError(object sender, UploadErrorEventArgs e)
        {
            var x = sender as string;
            if(ProfilePicture == x)
                _pageDialogService.DisplayAlertAsync(AppResources.error, e.LocalizedMessage, AppResources.ok);                
        }

        public DelegateCommand NextCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    // Validate stops at the first failing field and shows one dialog for it.
                    IsValid = await Validate();
                    if (IsValid)
                    {                        
                        UserData.Name = Name;
                        UserData.Username = Username;
                        UserData.Email = Email;
                        UserData.Mobile = Mobile;
                        // ProfilePicture holds the download URL only once the upload completed;
                        // before that it is still the local path, which is not sent.
                        UserData.ProfilePicture = ProfilePicture?.StartsWith("http") == true ? ProfilePicture : null;
                        NavigationParameters nav = new NavigationParameters
                        {
                            { "UserData", UserData }
                        };
                        await _navigationService.NavigateAsync("SignupStep3", nav);
                    }                    
                });
            }
        }
        private bool isValidName;

        public bool IsValidName
        {
            get { return isValidName; }
            set { SetProperty(ref isValidName , value); }
        }
        private bool isValidUsername;

        public bool IsValidUsername
        {
            get { return isValidUsername; }
            set { SetProperty(ref isValidUsername , value); }
        }
        private bool isValidEmail;

        public bool IsValidEmail
        {
            get { return isValidEmail; }
            set { SetProperty(ref isValidEmail ,value); }
        }
        private bool isValidMobile;

        public bool IsValidMobile
        {
            get { return isValidMobile; }
            set { SetProperty(ref isValidMobile,value); }
        }

        /// <summary>
        /// Checks run in order: name, blank username, taken username, email, then mobile. Each
        /// IsValid flag is set true once its field passes and is never set back to false here. For
        /// mobile, "12345678" (8 characters) fails, "123456789" (9) passes, and any value longer
        /// than 15 characters fails.
        /// </summary>
        private async Task<bool> Validate()
        {
            if (string.IsNullOrWhiteSpace(Name))
            {
                await _pageDialogService.DisplayAlertAsync("Error", "Name can't be empty", "OK");
                return false;
            }
            IsValidName = true;
            if (string.IsNullOrWhiteSpace(Username))
            {
                await _pageDialogService.DisplayAlertAsync("Error", "Invalid Username", "OK");
                return false;
            }
            if (UserTaken)
            {
                await _pageDialogService.DisplayAlertAsync("Error", "User Name already taken", "OK");
                return false;
            }
            IsValidUsername = true;
            if (!RegexUtilities.IsValidEmail(Email))
            {
                await _pageDialogService.DisplayAlertAsync("Error", "Invalid or Empty Email", "OK");
                return false;
            }
            IsValidEmail = true;
            if (string.IsNullOrWhiteSpace(Mobile) || Mobile.Length < 9 || Mobile.Length > 15)
            {
                await _pageDialogService.DisplayAlertAsync("Error", "Invalid Mobile Number", "OK");
                return false;
            }
            IsValidMobile = true;
            return true;
        }
        /// <summary>
        /// The parameter shadows the Username property, so the result applies to whatever text the
        /// command was given. True means the name is available, which shows the tick and clears
        /// UserTaken; false marks it taken.
        /// </summary>
        public async Task CheckUsername(string Username)
        {
            var (result, response) = await new HttpTaskHandler().SetPolicy(new ExceptionPolicy(typeof(InternetException), RetryAction.No_Retry, false, true))
                .Process(() => _accountService.UsernameAvailability(Username));
            Response = response;
            // A null result leaves ShowTick and UserTaken unchanged and shows no dialog.
            if (result?.Data!=null)
            {
                if (result.Data)
                {
                    UserTaken = false;
                    ShowTick = true;
                }
                else
                {
                    ShowTick = false;                    
                    UserTaken = true;
                }
            }
            else if(result != null)
                await _pageDialogService.DisplayAlertAsync(AppResources.error, result.Message, AppResources.ok);
        }
        IDisposable sub;
        /// <summary>
        /// Disposes sub when it is set; the file-service handlers are only detached when a new
        /// photo is picked.
        /// </summary>
        public void Dispose()
        {
            sub?.Dispose();
        }
    }
}
