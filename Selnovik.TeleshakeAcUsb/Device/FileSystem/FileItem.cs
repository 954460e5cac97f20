/*
 * File node in the device file tree that can also carry the file's raw bytes.
 */
namespace Selnovik.TeleshakeAcUsb.Device.FileSystem
{
    public sealed class FileItem : FileSystemItem
    {
        public override string Path { get; protected set; }
        public byte[] Bytes { get; set; }

        public FileItem(string path) : base(path) { }
    }
}
