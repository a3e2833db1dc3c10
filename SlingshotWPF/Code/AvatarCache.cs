/*
 * Turns an http or https URL into a frozen BitmapImage and caches it by exact URL string in a
 * static dictionary that is created on first use, so repeated requests for the same URL get the
 * same instance. Empty input, or input that does not start with the letters http in any case,
 * yields null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace SlingshotWPF.Code
{
    public static class AvatarCache
    {
        //returns a windows media image source for a web url. 
        private static Dictionary<string, BitmapImage> Cache;
        
        public static BitmapImage GetImageFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            if (url.Length < 4 || url.Substring(0, 4).ToUpperInvariant() != "HTTP")
            {
                return null;
            }

            if (Cache == null)
            {
                Cache = new Dictionary<string, BitmapImage>();
            }

            BitmapImage CachedImage = null;
            Cache.TryGetValue(url, out CachedImage);

            if (CachedImage == null)
            {
                CachedImage = new BitmapImage(new Uri(url));
                try
                {
                    // Freezing makes the image read-only and usable from threads other than the
                    // one that created it; a failed freeze is ignored and the image is cached
                    // anyway.
                    if (!CachedImage.IsFrozen)
                    {
                        CachedImage.Freeze();
                    }
                }
                catch { }

                if (CachedImage != null)
                {
                    Cache.Add(url, CachedImage);
                }
            }

            return CachedImage;
        }
    }
}
