using System.IO;
using Microsoft.Xna.Framework.Media;

namespace ArianKulp
{
    public static class PhotoUtilities
    {
        /// <summary>
        /// Saves the picture in the phone's pictures hub; true when it was saved.
        /// </summary>
        public static bool SaveToPicturesHub(string name, Stream picture)
        {
            try
            {
                new MediaLibrary().SavePicture(name, picture);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
