/*
 * Stand-in for Xam.Plugin.Media (camera and gallery are a device). Settings of the environment
 * play them: OBVIVIK_CAMERA_PHOTO names the image file that the camera takes, OBVIVIK_GALLERY_PHOTO
 * the one that the person picks from the gallery. A source without its setting is not available;
 * a setting that names no existing file is the person cancelling.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Full,
        MaxWidthHeight
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int? MaxWidthHeight { get; set; }
    }

    public class StoreCameraMediaOptions : PickMediaOptions
    {
    }

    public class MediaFile : IDisposable
    {
        private readonly string _path;

        public MediaFile(string path)
        {
            _path = path;
        }

        public Stream GetStream() => File.OpenRead(_path);

        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new Media();

        private class Media : IMedia
        {
            private static string Camera => Environment.GetEnvironmentVariable("OBVIVIK_CAMERA_PHOTO");
            private static string Gallery => Environment.GetEnvironmentVariable("OBVIVIK_GALLERY_PHOTO");

            public bool IsCameraAvailable => !string.IsNullOrEmpty(Camera);
            public bool IsTakePhotoSupported => IsCameraAvailable;
            public bool IsPickPhotoSupported => !string.IsNullOrEmpty(Gallery);

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Photo(Camera, "camera");

            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Photo(Gallery, "gallery");

            private static Task<MediaFile> Photo(string path, string source)
            {
                if (string.IsNullOrEmpty(path))
                    throw new NotSupportedException($"No {source} on this device");

                return Task.FromResult(File.Exists(path) ? new MediaFile(path) : null);
            }
        }
    }
}
