/*
 * Fetches signed file URLs from the backend and uploads local files with an HTTP PUT in three
 * ways: a WebClient upload that reports progress, completion and failure through events raised
 * with the file path as sender; a Task-returning WebClient upload that reports a 0 to 1 fraction
 * to an IProgress and ends its task from the completion callback; and an HttpClient PUT that
 * streams the file and returns true only on a success status. Failures caught in each path are
 * sent to App Center Crashes before being reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using GarreTra.Mobile.Models;
using GarreTra.Mobile.Resources;
using Newtonsoft.Json;

namespace GarreTra.Mobile.Services.FileUpload
{
    /// <summary>
    /// Passed with UploadError: a user-facing message from the resources plus the caught exception.
    /// </summary>
    public class UploadErrorEventArgs : EventArgs
    {
        public string LocalizedMessage { get; set; }
        public Exception Exception { get; set; }
    }

    public class FileService : IFileService
    {
        private readonly IRequestProvider _requestProvider;
        private readonly string BaseUrl;

        public event EventHandler<UploadDataCompletedEventArgs> UploadDataCompleted;
        public event EventHandler<UploadProgressChangedEventArgs> UploadProgressChanged;
        public event EventHandler<UploadErrorEventArgs> UploadError;

        public FileService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
            // The File/ segment is fixed here, so the methods below append only the action name.
            BaseUrl = BaseFactory.GetBaseURI() + "File/";
        }

        /// <summary>
        /// Get Signed URL
        /// </summary>
        /// <returns></returns>
        public async Task<BaseModel<FileModel>> DownloadSecureFile(string file)
        {
            // Asks the auth handler for authenticated headers; GetCdnSignedUrl below passes false
            // to the same lookup instead.
            return await _requestProvider.GetAsync<FileModel>($"{BaseUrl}DownloadSecureFile/{file}", true);
        }

        /// <summary>
        /// Get Signed URL
        /// </summary>
        /// <returns></returns>
        public async Task<BaseModel<FileModel>> GetCdnSignedUrl(string file)
        {
            return await _requestProvider.GetAsync<FileModel>($"{BaseUrl}GetCdnSignedUrl?file={file}", false);
        }

        /// <summary>
        /// Get Signed URL
        /// </summary>
        /// <returns></returns>
        public async Task<BaseModel<FileModel>> GetSecureSignedUrl(string file)
        {
            return await _requestProvider.GetAsync<FileModel>($"{BaseUrl}GetSecureSignedUrl?file={file}", true);
        }

        public void UploadFile(string uploadUrl, string filePath, Dictionary<string, string> headers)
        {
            try
            {
                using (var client = new WebClient())
                {
                    foreach (var header in headers)
                    {
                        client.Headers.Add(header.Key, header.Value);
                    }

                    // The handlers pass filePath as the sender, so one subscriber can tell
                    // concurrent uploads apart by path.
                    client.UploadProgressChanged += (sender, e) => UploadProgressChanged?.Invoke(filePath, e);
                    client.UploadDataCompleted += (sender, e) => UploadDataCompleted?.Invoke(filePath, e);

                    // The whole file is read into memory and sent with PUT; this call starts the
                    // upload and returns, so the try only catches errors raised before or while
                    // starting, such as a missing file.
                    client.UploadDataAsync(new Uri(uploadUrl), "PUT", File.ReadAllBytes(filePath));
                }
            }
            catch (WebException we)
            {
                Crashes.TrackError(we);
                UploadError?.Invoke(filePath, new UploadErrorEventArgs() { Exception = we, LocalizedMessage = AppResources.uploadfailed });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                UploadError?.Invoke(filePath, new UploadErrorEventArgs() { Exception = e, LocalizedMessage = AppResources.somethingwrong });
            }
        }

        public Task UploadFile(string uploadUrl, string filePath, Dictionary<string, string> headers, IProgress<float> progress = null, CancellationToken token = default(CancellationToken))
        {
            var tcs = new TaskCompletionSource<bool>();

            try
            {
                using (var client = new WebClient())
                {
                    // Cancellation reaches the upload only through CancelAsync; the task then ends
                    // from the completion handler below.
                    token.Register(client.CancelAsync);

                    foreach (var header in headers)
                    {
                        client.Headers.Add(header.Key, header.Value);
                    }
 
                    // The bytes are read once up front so the progress handler can divide by their
                    // length, e.g. 512000 of 1024000 bytes sent reports 0.5.
                    var contentBytes = File.ReadAllBytes(filePath);
                    client.UploadProgressChanged += (sender, e) =>{
                        progress?.Report((float)e.BytesSent / contentBytes.Length);
                    };

                    client.UploadDataCompleted += (sender, e) =>{
                        // The task ends here from the client's completion event: faulted with its
                        // error, or true on success.
                        if (e.Error != null)
                            tcs?.SetException(e.Error);
                        else
                            tcs?.SetResult(true);
                    };

                    client.UploadDataAsync(new Uri(uploadUrl), "PUT", contentBytes);
                }
            }
            catch (WebException we)
            {
                // Only the header names are logged, joined by new lines, not their values.
                var p = new Dictionary<string, string>() {
                    {"Case", "Uploading Video Failed" },
                    {"uploadUrl", uploadUrl },
                    {"filePath", filePath },
                    {"headers", String.Join(Environment.NewLine, headers.Keys) }
                };
                Crashes.TrackError(we, p);
                tcs?.SetException(we);
            }
            catch (Exception e)
            {
                var p = new Dictionary<string, string>() {
                    {"Case", "Uploading Video Failed" },
                    {"uploadUrl", uploadUrl },
                    {"filePath", filePath },
                    {"headers", headers == null ? null : String.Join(Environment.NewLine, headers.Keys) }
                };
                Crashes.TrackError(e, p);
                tcs?.SetException(e);
            }

            // The task is returned before the upload completes; callers await it to see the
            // outcome.
            return tcs.Task;
        }

        public async Task<bool> UploadFileHttp(string uploadUrl, string filePath, Dictionary<string, string> headers)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    foreach (var header in headers)
                        client.DefaultRequestHeaders.Add(header.Key, header.Value);

                    // The file is streamed rather than read whole; any status outside 2xx gives
                    // false, and any exception is logged and also gives false, so callers see no
                    // error detail.
                    var response = await client.PutAsync(uploadUrl, new StreamContent(fileStream));
                    if (response.IsSuccessStatusCode)
                        return true;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }
    }
}
