// Stand-in for Plugin.Media's CrossMedia: the "camera" and the "gallery" both hand out the images in the folder RALTELIX_MEDIA_DIR names, one per pick, in name order; none there means the user cancelled.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        static readonly Lazy<IMedia> current = new Lazy<IMedia>(() => new FolderMedia());

        public static IMedia Current => current.Value;
    }

    sealed class FolderMedia : IMedia
    {
        int picks;

        public Task<bool> Initialize() => Task.FromResult(true);

        /// <summary>
        /// Always true in this stub, whatever the device, unlike the plugin, which reports whether
        /// a camera is present.
        /// </summary>
        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));
            // Apart from the null check, the options are ignored: no resize, compression or save
            // location applies.
            return Task.FromResult(Next("camera"));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Task.FromResult(Next("gallery"));

        // One image per multi-pick: the same next image a single pick would give.
        public Task<List<MediaFile>> PickPhotosAsync(PickMediaOptions options = null)
        {
            var file = Next("gallery");
            return Task.FromResult(file == null ? null : new List<MediaFile> { file });
        }

        MediaFile Next(string source)
        {
            var dir = Environment.GetEnvironmentVariable("RALTELIX_MEDIA_DIR");
            if (string.IsNullOrWhiteSpace(dir) || !Directory.Exists(dir))
            {
                Console.Out.WriteLine($"[media] {source}: cancelled (no media folder)");
                return null;
            }

            var images = Directory.GetFiles(dir)
                .Where(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal)
                .ToList();
            if (images.Count == 0)
            {
                Console.Out.WriteLine($"[media] {source}: cancelled (no image in {dir})");
                return null;
            }

            string chosen;
            lock (this)
                chosen = images[picks++ % images.Count];
            Console.Out.WriteLine($"[media] {source}: picked {chosen}");
            return new MediaFile(chosen);
        }
    }
}
