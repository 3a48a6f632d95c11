/*
 * Supplies map pin icons as Google Maps BitmapDescriptors, returned as object through the shared
 * interface. Only embedded resources are supported. Each resource is decoded once and cached by
 * its name for the life of the factory.
 */
using Android.Graphics;
using Android.Gms.Maps.Model;
using AlsaNix.Services;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace AlsaNix.Droid.PlatformImplementations
{
    public class PlatformPinImageFactory : IPlatformPinImageFactory
    {
        private Dictionary<string, BitmapDescriptor> _pinImageCache;

        public PlatformPinImageFactory()
        {
            _pinImageCache = new Dictionary<string, BitmapDescriptor>();
        }

        public async Task<object> GetPinImageFromResourceAsync(string resource)
        {
            // Two concurrent calls for the same uncached resource can both decode; the first
            // descriptor added is kept.
            if (!_pinImageCache.ContainsKey(resource))
            {
                // The name must be a full manifest resource name in the assembly that holds App.
                using (var imageStream = Assembly.GetAssembly(typeof(App)).GetManifestResourceStream(resource))
                {
                    var decodedBitmap = await BitmapFactory.DecodeStreamAsync(imageStream);
                    BitmapDescriptor pinImage = BitmapDescriptorFactory.FromBitmap(decodedBitmap);
                    _pinImageCache.TryAdd(resource, pinImage);
                }
            }
            return _pinImageCache[resource];
        }

        /// <summary>
        /// Stream and URL sources are not supported. The returned task is already faulted with
        /// NotSupportedException, so the exception surfaces when the task is awaited, not at the
        /// call.
        /// </summary>
        public Task<object> GetPinImageFromStreamAsync(Stream resourceStream)
        {
            return Task.FromException<object>(new System.NotSupportedException());
        }

        public Task<object> GetPinImageFromUrlAsync(string url)
        {
            return Task.FromException<object>(new System.NotSupportedException());
        }
    }
}
