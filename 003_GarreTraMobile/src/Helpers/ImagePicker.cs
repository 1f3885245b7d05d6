/*
 * Asks the user through an action sheet whether to use the camera or the gallery, then takes or
 * picks a photo with the Plugin.Media CrossMedia API and wraps the outcome in a
 * BaseModel<MediaFile>. The outcome is reported through StatusCode strings rather than exceptions.
 * The codes are "100" for success, "101" for a camera photo over the size limit, "300" for a
 * cancelled sheet and "301" when no photo comes back. "501" means the camera is unavailable, "502"
 * means the gallery is unavailable, and "ERROR" carries the message of any exception thrown.
 */
using GarreTra.Mobile.Models;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prism.Services;
using System;
using System.Threading.Tasks;

namespace GarreTra.Mobile.Helpers
{
    public class ImagePicker : IImagePicker
    {
        public IPageDialogService PageDialogService { get; }

        public ImagePicker(IPageDialogService pageDialogService)
        {
            PageDialogService = pageDialogService;
        }

        public async Task<BaseModel<MediaFile>> GetAPhotoAsync(double? maxFileSize = null)
        {
            BaseModel<MediaFile> response = new BaseModel<MediaFile>();

            try
            {
                var selection = await PageDialogService.DisplayActionSheetAsync(Resources.AppResources.imagesource, Resources.AppResources.cancel, null,
                new string[] { Resources.AppResources.camera, Resources.AppResources.gallery });

                // A null selection is treated the same as pressing the cancel button.
                if (selection == null || selection == Resources.AppResources.cancel)
                {
                    response.StatusCode = "300";
                    response.Message = "Photo Selection Cancelled";
                    return response;
                }

                if (selection == Resources.AppResources.camera)
                {
                    // Both camera checks must pass; otherwise the result is "501" and the camera
                    // is never opened.
                    if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
                    {
                        var photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            CompressionQuality = 80,
                        });

                        if (photo != null)
                        {
                            long photoSize;
                            // Only the length is needed, so the stream is disposed straight after
                            // it is read.
                            using (var stream = photo.GetStream())
                                photoSize = stream.Length;
                            // Compares the size in bytes with maxFileSize. When maxFileSize is
                            // null the lifted comparison is false, so any size passes. With a
                            // limit of 2000000, a 2500000-byte photo returns "101" but still
                            // carries the photo in Data.
                            if (photoSize > maxFileSize)
                            {
                                response.Data = photo;
                                response.StatusCode = "101";
                                response.Message = Resources.AppResources.ExceedsFileSize;
                                return response;
                            }

                            response.Data = photo;
                            response.StatusCode = "100";
                            response.Message = "Success";
                            return response;
                        }

                        response.StatusCode = "301";
                        response.Message = "Operation Cancelled, No Photo Picked";
                        return response;
                    }

                    response.Message = Resources.AppResources.CameraUnavailable;
                    response.StatusCode = "501";
                    return response;
                }

                // Any selection other than cancel or camera reaches this point as the gallery
                // choice. Photos picked here are not checked against maxFileSize.
                if (CrossMedia.Current.IsPickPhotoSupported)
                {
                    var photo = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        CompressionQuality = 80
                    });

                    if (photo != null)
                    {
                        response.Data = photo;
                        response.StatusCode = "100";
                        response.Message = "Success";
                        return response;
                    }

                    response.StatusCode = "301";
                    response.Message = "Operation Cancelled, No Photo Taken";
                    return response;
                }

                response.Message = Resources.AppResources.GalleryUnavailable;
                response.StatusCode = "502";
                return response;
            }
            catch (Exception e)
            {
                // Any exception from the dialog or the media plugin ends here with status "ERROR",
                // and Data is left unassigned.
                response.Message = e.Message;
                response.StatusCode = "ERROR";
                return response;
            }
        }
    }
}
