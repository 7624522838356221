/*
 * Abstract image source: image count, per-index info and texture, and a loaded flag.
 */
namespace WpfApp1.tools
{
    abstract class ImageLibrary
    {
        public abstract int getImageCount();
        public abstract ImageInfo getImageInfo(int index);
        public abstract Texture getTex(int index);
        public abstract bool isLoaded();


    }
}
