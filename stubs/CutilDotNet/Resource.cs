// Stand-in for CutilDotNet.Resource, the host library's image resources. The maker's images are
// not here: each name gets a blank placeholder of the asked size, made once and kept.
using System.Collections.Generic;
using System.Drawing;

namespace CutilDotNet.Resource
{
    public class ResourceImageList
    {
        private readonly List<Bitmap> images = new List<Bitmap>();
        private readonly Dictionary<string, int> indexByName = new Dictionary<string, int>();

        public Bitmap this[int index] => images[index];

        /// <summary>The image-list index of the named image at the given size.</summary>
        public int AddResource(string name, int width, int height, Color transparencyColor)
        {
            string key = name + "|" + width + "x" + height;
            lock (images)
            {
                if (!indexByName.TryGetValue(key, out int index))
                {
                    index = images.Count;
                    images.Add(Placeholder(width, height, transparencyColor));
                    indexByName[key] = index;
                }
                return index;
            }
        }

        /// <summary>A copy of the named image, for the caller to keep or dispose.</summary>
        public Bitmap GetBitmap(string name, Color transparencyColor)
        {
            return new Bitmap(this[AddResource(name, 16, 16, transparencyColor)]);
        }

        private static Bitmap Placeholder(int width, int height, Color transparencyColor)
        {
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
                graphics.Clear(transparencyColor);
            bitmap.MakeTransparent(transparencyColor);
            return bitmap;
        }
    }
}
