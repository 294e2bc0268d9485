// Stand-in for CutilDotNet.Shell and CutilDotNet.OsSpecific, the host library's Windows shell
// namespace. Here the shell's work is done on this machine's real file system: the desktop and
// the computer are the roots, the computer's drive is "/", folders are the real directories
// (read when expanded), a FileSystemWatcher reports folders created and deleted on disk, and a
// thumbnail is the image file scaled. The shell's icons are not here: blank placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CutilDotNet.Shell
{
    public enum ShellItemUpdateType { ItemChanged, ImageChanged, Collapse, FolderCreated, FolderDeleted }

    public class ShellItemUpdateEventArgs : EventArgs
    {
        public ShellItemUpdateEventArgs(ShellItem oldItem, ShellItem newItem, ShellItemUpdateType updateType)
        {
            OldItem = oldItem;
            NewItem = newItem;
            UpdateType = updateType;
        }

        public ShellItem OldItem { get; }
        public ShellItem NewItem { get; }
        public ShellItemUpdateType UpdateType { get; }
    }

    public delegate void ShellItemUpdateEventHandler(object sender, ShellItemUpdateEventArgs e);

    /// <summary>ContinueUpdate false stops the update in progress; the next change on disk starts a new one.</summary>
    public class ShellUpdateCondition
    {
        public bool ContinueUpdate { get; set; } = true;
    }

    /// <summary>Folders by index or by display name.</summary>
    public class ShellItemCollection : IEnumerable
    {
        private readonly List<ShellItem> items = new List<ShellItem>();

        public int Count { get { lock (items) return items.Count; } }
        public ShellItem this[int index] { get { lock (items) return items[index]; } }
        public ShellItem this[string text] { get { lock (items) return items.FirstOrDefault(i => string.Equals(i.Text, text, StringComparison.OrdinalIgnoreCase)); } }
        public bool Contains(string text) => this[text] != null;
        public IEnumerator GetEnumerator() { lock (items) return items.ToList().GetEnumerator(); }
        internal void Add(ShellItem item) { lock (items) items.Add(item); }
        internal void Remove(ShellItem item) { lock (items) items.Remove(item); }
        internal void Clear() { lock (items) items.Clear(); }
    }

    public class ShellItem : IComparable
    {
        internal const int FolderImage = 0, OpenFolderImage = 1, ComputerImage = 2, DesktopImage = 3;

        private readonly ShellBrowser browser;
        private readonly ShellItem parent;
        private FileSystemWatcher watcher;
        private bool expanded;

        internal ShellItem(ShellBrowser browser, ShellItem parent, string text, string path, object pidl, int imageIndex)
        {
            this.browser = browser;
            this.parent = parent;
            Text = text;
            Path = path;
            PIDLFull = pidl;
            ImageIndex = imageIndex;
            SelectedImageIndex = imageIndex == FolderImage ? OpenFolderImage : imageIndex;
            SubFolders = new ShellItemCollection();
        }

        internal static ShellItem Folder(ShellBrowser browser, ShellItem parent, string path)
        {
            string name = System.IO.Path.GetFileName(path.TrimEnd('/'));
            return new ShellItem(browser, parent, name.Length > 0 ? name : path, path, path, FolderImage);
        }

        public string Text { get; }
        /// <summary>The folder on disk; empty for the computer, which is no folder.</summary>
        public string Path { get; }
        /// <summary>The item's identity: equal for the same place.</summary>
        public object PIDLFull { get; }
        public int ImageIndex { get; }
        public int SelectedImageIndex { get; }
        public bool IsFolder => Path.Length > 0;
        public ShellItemCollection SubFolders { get; }

        public bool HasSubfolder
        {
            get
            {
                if (!IsFolder || PIDLFull as string == ShellBrowser.DesktopKey)
                    return true;
                try { return Directory.EnumerateDirectories(Path).Any(); }
                catch (Exception) { return false; }
            }
        }

        /// <summary>Reads the sub-folders once (files are not listed); false when the folder cannot be read.</summary>
        public bool Expand(bool includeFiles, bool includeFolders, IntPtr owner)
        {
            if (expanded)
                return true;
            if (this == browser.ComputerItem)
            {
                SubFolders.Add(Folder(browser, this, "/"));
            }
            else
            {
                if (this == browser.DesktopItem)
                    SubFolders.Add(browser.ComputerItem);
                if (!Directory.Exists(Path))
                    return expanded = this == browser.DesktopItem;
                try
                {
                    foreach (string directory in Directory.GetDirectories(Path).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
                        SubFolders.Add(Folder(browser, this, directory));
                }
                catch (Exception)
                {
                    SubFolders.Clear();
                    return false;
                }
                Watch();
            }
            expanded = true;
            return true;
        }

        public void Clear(bool files, bool folders)
        {
            watcher?.Dispose();
            watcher = null;
            SubFolders.Clear();
            expanded = false;
        }

        public int CompareTo(object other)
        {
            return string.Compare(Text, (other as ShellItem)?.Text, StringComparison.CurrentCultureIgnoreCase);
        }

        public static string GetRealPath(ShellItem item)
        {
            return item.Path;
        }

        private void Watch()
        {
            watcher = new FileSystemWatcher(Path) { NotifyFilter = NotifyFilters.DirectoryName, IncludeSubdirectories = false };
            watcher.Created += (sender, e) => Created(e.FullPath);
            watcher.Deleted += (sender, e) => Deleted(e.FullPath);
            watcher.Renamed += (sender, e) => { Deleted(e.OldFullPath); Created(e.FullPath); };
            watcher.EnableRaisingEvents = true;
        }

        private void Created(string path)
        {
            if (!Directory.Exists(path) || SubFolders.Cast<ShellItem>().Any(i => i.Path == path))
                return;
            ShellItem item = Folder(browser, this, path);
            SubFolders.Add(item);
            browser.Report(this, new ShellItemUpdateEventArgs(null, item, ShellItemUpdateType.FolderCreated));
        }

        private void Deleted(string path)
        {
            ShellItem item = SubFolders.Cast<ShellItem>().FirstOrDefault(i => i.Path == path);
            if (item == null)
                return;
            item.Clear(false, true);
            SubFolders.Remove(item);
            browser.Report(this, new ShellItemUpdateEventArgs(item, this, ShellItemUpdateType.FolderDeleted));
        }
    }

    public class ShellBrowser
    {
        internal const string DesktopKey = "::desktop", ComputerKey = "::computer";

        public ShellBrowser()
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            DesktopItem = new ShellItem(this, null, "Desktop", desktop, DesktopKey, ShellItem.DesktopImage);
            ComputerItem = new ShellItem(this, DesktopItem, MyComputerName, "", ComputerKey, ShellItem.ComputerImage);
        }

        public ShellItem DesktopItem { get; }
        internal ShellItem ComputerItem { get; }
        public string MyComputerName => "Computer";
        public string NetworkName => "Network";
        public string RecycleBinName => "Recycle Bin";
        public string ControlPanelName => "Control Panel";
        public ShellUpdateCondition UpdateCondition { get; } = new ShellUpdateCondition();

        public event ShellItemUpdateEventHandler ShellItemUpdate;

        /// <summary>The folder at the path (written with / or \), the desktop for "desktop", or null.</summary>
        public ShellItem SearchShellItem(string path)
        {
            if (string.Equals(path, "desktop", StringComparison.OrdinalIgnoreCase))
                return DesktopItem;
            string real = ShellAPI.RealPath(path);
            return Directory.Exists(real) ? ShellItem.Folder(this, null, real) : null;
        }

        internal void Report(ShellItem sender, ShellItemUpdateEventArgs e)
        {
            UpdateCondition.ContinueUpdate = true;
            if (UpdateCondition.ContinueUpdate)
                ShellItemUpdate?.Invoke(sender, e);
        }
    }

    /// <summary>The small icons of the folder tree: blank placeholders for folder, open folder, computer and desktop.</summary>
    public static class ShellImageList
    {
        private static ImageList smallImages;

        public static void SetSmallImageList(TreeView treeView)
        {
            if (smallImages == null)
            {
                smallImages = new ImageList { ImageSize = new Size(16, 16) };
                for (int i = 0; i < 4; i++)
                    smallImages.Images.Add(new Bitmap(16, 16));
            }
            treeView.ImageList = smallImages;
        }
    }

    public static class ShellAPI
    {
        [Flags]
        public enum SHGFI : uint
        {
            ICON = 0x100, DISPLAYNAME = 0x200, LARGEICON = 0x0,
            SHGFI_ICON = ICON, SHGFI_DISPLAYNAME = DISPLAYNAME, SHGFI_LARGEICON = LARGEICON
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        public static readonly uint cbFileInfo = (uint)Marshal.SizeOf(typeof(SHFILEINFO));

        private static Icon fileIcon;

        /// <summary>A path written with \ as separator, as the callers build it, on this file system.</summary>
        internal static string RealPath(string path)
        {
            string real = path.Replace('\\', '/');
            while (real.Contains("//"))
                real = real.Replace("//", "/");
            return real.Length > 1 ? real.TrimEnd('/') : real;
        }

        /// <summary>
        /// Zero when the path does not exist; otherwise a non-zero success flag. The display name is
        /// the file name, the icon a blank placeholder.
        /// </summary>
        public static IntPtr SHGetFileInfo(string path, uint attributes, ref SHFILEINFO info, uint size, SHGFI flags)
        {
            string real = RealPath(path);
            if (!File.Exists(real) && !Directory.Exists(real))
                return IntPtr.Zero;
            if ((flags & SHGFI.DISPLAYNAME) != 0)
                info.szDisplayName = real == "/" ? "/" : System.IO.Path.GetFileName(real);
            if ((flags & SHGFI.ICON) != 0)
            {
                if (fileIcon == null)
                    using (Bitmap blank = new Bitmap(32, 32))
                        fileIcon = Icon.FromHandle(blank.GetHicon());
                info.hIcon = fileIcon.Handle;
            }
            return new IntPtr(1);
        }
    }

    public enum ThumbnailOptions { None }

    public static class WindowsThumbnailProvider
    {
        /// <summary>The image file scaled to fit width x height; an exception for a file that is no image.</summary>
        public static Bitmap GetThumbnailEx(string fileName, int width, int height, ThumbnailOptions options)
        {
            using (FileStream stream = File.OpenRead(ShellAPI.RealPath(fileName)))
            using (Image image = Image.FromStream(stream))
            {
                double scale = Math.Min((double)width / image.Width, (double)height / image.Height);
                Bitmap thumbnail = new Bitmap(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
                using (Graphics graphics = Graphics.FromImage(thumbnail))
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(image, 0, 0, thumbnail.Width, thumbnail.Height);
                }
                return thumbnail;
            }
        }
    }
}

namespace CutilDotNet.OsSpecific
{
    /// <summary>Switches the thread's locale for the shell's dialogs on Windows; no effect here.</summary>
    public sealed class OsWrapLocale : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
