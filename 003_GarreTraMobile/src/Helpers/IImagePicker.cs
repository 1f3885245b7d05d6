/*
 * Declares the photo picker that App maps to ImagePicker; the photo comes back wrapped as a
 * Plugin.Media MediaFile.
 */
using System.Threading.Tasks;
using GarreTra.Mobile.Models;
using Plugin.Media.Abstractions;

namespace GarreTra.Mobile.Helpers
{
    public interface IImagePicker
    {
        Task<BaseModel<MediaFile>> GetAPhotoAsync(double? maxFileSize = null);
    }
}
