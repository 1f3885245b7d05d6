using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using GarreTra.Mobile.Models;

namespace GarreTra.Mobile.Services.FileUpload
{
    /// <summary>
    /// Gets signed upload URLs and uploads files to them. The void UploadFile reports through the
    /// events, with the file path as sender; the Task one through its progress and result.
    /// </summary>
    public interface IFileService
    {
        event EventHandler<UploadDataCompletedEventArgs> UploadDataCompleted;
        event EventHandler<UploadProgressChangedEventArgs> UploadProgressChanged;
        event EventHandler<UploadErrorEventArgs> UploadError;

        Task<BaseModel<FileModel>> GetCdnSignedUrl(string file);
        void UploadFile(string uploadUrl, string filePath, Dictionary<string, string> headers);
        Task UploadFile(string uploadUrl, string filePath, Dictionary<string, string> headers, IProgress<float> progress = null, CancellationToken token = default(CancellationToken));
    }
}
