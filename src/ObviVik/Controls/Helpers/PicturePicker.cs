/*
 * Gets a photo from the camera or the gallery through the Media plugin and wraps the outcome in a
 * Result. Pick chooses the source from the device's capabilities and may ask the user through a
 * three-button popup. Each source path first secures its permission, then takes or picks the
 * photo. A refused permission becomes an error Result, and a null file becomes a cancelled one.
 * The Result owns the MediaFile and exposes its contents as the plugin stream, a copied memory
 * stream or a byte array.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using ObviVik.Controls.Extensions;
using ObviVik.Commons.Extensions;

namespace ObviVik.Controls.Helpers
{
    public class PicturePicker
    {
        /// <summary>
        /// Popup and error texts are translated when the picker is constructed and can be replaced
        /// before Pick is called.
        /// </summary>
        public string PopupTitle { get; set; } = "Photo".TranslateFromFrToCurrentLocale();
        public string PopupMessage { get; set; } = "Comment voulez vous choisir la photo ?".TranslateFromFrToCurrentLocale();
        public string PopupCameraButton { get; set; } = "Caméra".TranslateFromFrToCurrentLocale();
        public string PopupGalleryButton { get; set; } = "Galerie".TranslateFromFrToCurrentLocale();
        public string PopupCancelButton { get; set; } = "Annuler".TranslateFromFrToCurrentLocale();

        public string ErrorMissingCameraPermission { get; set; } = "L'application a besoin de la permission d'accès à la caméra".TranslateFromFrToCurrentLocale();
        public string ErrorMissingGalleryPermission { get; set; } = "L'application a besoin de la permission d'accès au disque".TranslateFromFrToCurrentLocale();

        /// <summary>
        /// When these options are left null, each path uses its own default, which limits width and
        /// height to 1024.
        /// </summary>
        public PickMediaOptions PickPhotoOptions { get; set; }
        public StoreCameraMediaOptions StoreCameraPictureOptions { get; set; }

        public static Task<Result> PickPicture()
        {
            return new PicturePicker().Pick();
        }

        public Task<Result> Pick()
        {
            // The user is asked only when both taking and picking photos are possible. Otherwise
            // the source is chosen without a prompt.
            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported && CrossMedia.Current.IsPickPhotoSupported)
            {
                return PromptUserForSource();
            }

            if (CrossMedia.Current.IsPickPhotoSupported)
            {
                return PickFromGallery();
            }

            // Reached whenever picking is not supported, whatever the camera state.
            return PickFromCamera();
        }

        private async Task<Result> PromptUserForSource()
        {
            // The buttons are ordered Cancel, Gallery, Camera. The tuple overload maps the pressed
            // position back to its ChoiceResult, so reordering the buttons keeps each label paired
            // with its value.
            var result = await PopupExtensions.ShowPopupWithButtons(PopupTitle, PopupMessage, (PopupCancelButton, ChoiceResult.Cancel), (PopupGalleryButton, ChoiceResult.Gallery), (PopupCameraButton, ChoiceResult.Camera));

            switch (result)
            {
                case ChoiceResult.Camera:
                    return await PickFromCamera();
                case ChoiceResult.Gallery:
                    return await PickFromGallery();
                // Cancel, or any other value, ends as a cancelled Result without checking any
                // permission.
                default:
                    return Result.FromCancelled();
            }
        }

        private async Task<Result> PickFromCamera()
        {
            // The permission is checked first. If it is refused, an error Result carrying
            // ErrorMissingCameraPermission is returned and the camera is never opened.
            var success = await this.CheckOrRequestPermission<Permissions.Camera>();

            if (!success)
            {
                return Result.FromError(ErrorMissingCameraPermission);
            }

            var result = await CrossMedia.Current.TakePhotoAsync(StoreCameraPictureOptions ?? new StoreCameraMediaOptions()
            {
                PhotoSize = PhotoSize.MaxWidthHeight,
                MaxWidthHeight = 1024
            });

            // A null MediaFile from the plugin is treated as the user backing out, not as an
            // error.
            if (result == null)
            {
                return Result.FromCancelled();
            }

            return Result.FromFile(result);
        }

        private async Task<Result> PickFromGallery()
        {
            // The gallery path asks for storage read access instead of the camera permission.
            var success = await this.CheckOrRequestPermission<Permissions.StorageRead>();

            if (!success)
            {
                return Result.FromError(ErrorMissingGalleryPermission);
            }

            var result = await CrossMedia.Current.PickPhotoAsync(PickPhotoOptions ?? new PickMediaOptions()
            {
                PhotoSize = PhotoSize.MaxWidthHeight,
                MaxWidthHeight = 1024
            });

            if (result == null)
            {
                return Result.FromCancelled();
            }

            return Result.FromFile(result);
        }

        /// <summary>
        /// Private values carried by the buttons of the source popup.
        /// </summary>
        private enum ChoiceResult
        {
            Camera,
            Gallery,
            Cancel
        }

        /// <summary>
        /// The state follows from the two fields: a file means success, a non-empty Error means
        /// failure, and neither means cancelled. The Result owns MediaFile and disposes it, so the
        /// Result should be disposed once its contents have been read.
        /// </summary>
        public class Result : IDisposable
        {
            private bool _disposedValue;

            public MediaFile MediaFile { get; }

            public string Error { get; }

            public bool IsSuccess => MediaFile != null;

            /// <summary>
            /// FromError with null or empty text also reads as cancelled, because HasError needs a
            /// non-empty message.
            /// </summary>
            public bool IsCancelled => !HasError && MediaFile == null;

            public bool HasError => !string.IsNullOrEmpty(Error);

            private Result(MediaFile file, string error)
            {
                MediaFile = file;
                Error = error;
            }

            public static Result FromCancelled()
            {
                return new Result(null, null);
            }

            public static Result FromFile(MediaFile file)
            {
                return new Result(file, null);
            }

            public static Result FromError(string error)
            {
                return new Result(null, error);
            }

            /// <summary>
            /// Goes through AsMemoryStream, so the whole file is copied into memory first and the
            /// same error check applies.
            /// </summary>
            public async Task<byte[]> AsByteArray()
            {
                var stream = await AsMemoryStream();
                return stream.ToArray();
            }

            public async Task<MemoryStream> AsMemoryStream()
            {
                if (HasError)
                    throw new InvalidOperationException($"Error in result, can not read result file");

                // The file is copied into memory so the plugin stream can be closed before
                // returning. The copy is rewound to position 0 so the caller reads it from the
                // start.
                var outputStream = new MemoryStream();
                using (var mediaStream = MediaFile.GetStream())
                {
                    await mediaStream.CopyToAsync(outputStream);
                    outputStream.Seek(0, SeekOrigin.Begin);
                    return outputStream;
                }
            }

            /// <summary>
            /// Unlike AsMemoryStream, this returns the plugin's stream directly without copying,
            /// and the caller is left to dispose it.
            /// </summary>
            public Stream AsStream()
            {
                if (HasError)
                    throw new InvalidOperationException($"Error in result, can not read result file");

                return MediaFile.GetStream();
            }

            /// <summary>
            /// The flag makes repeated Dispose calls harmless. MediaFile is released only on the
            /// disposing path, which only the public Dispose takes.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!_disposedValue)
                {
                    if (disposing)
                    {
                        MediaFile?.Dispose();
                    }

                    _disposedValue = true;
                }
            }

            public void Dispose()
            {
                Dispose(disposing: true);
            }
        }
    }
}
