/*
 * Directory node in a device file tree, holding its child files and directories.
 */
using System.Collections.Generic;
using System.Linq;

namespace Selnovik.TeleshakeAcUsb.Device.FileSystem
{
    public sealed class DirectoryItem : FileSystemItem
    {
        public override string Path { get; protected set; }

        public List<FileSystemItem> Children { get; } = new List<FileSystemItem>();

        public override int Size
        {
            get => base.Size;
            // The assigned value is discarded and the sum of the children's sizes is stored
            // instead, so Size must be set again whenever the children change.
            set => base.Size = Children.Sum(x => x.Size);
        }

        public DirectoryItem(string path) : base(path) { }
    }
}
