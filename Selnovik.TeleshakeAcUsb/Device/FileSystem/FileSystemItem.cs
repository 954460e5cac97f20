/*
 * Base for file tree nodes with a path and a size. The constructor stores Path through the derived
 * class's override of the property.
 */
namespace Selnovik.TeleshakeAcUsb.Device.FileSystem
{
    public abstract class FileSystemItem
    {
        public abstract string Path { get; protected set; }

        public virtual int Size { get; set; }

        public FileSystemItem(string path)
        {
            this.Path = path;
        }
    }
}
