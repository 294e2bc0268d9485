/*
 * Shows the files of a folder as large-icon items and fills in their thumbnails after the list is
 * built. ReLoadItems collects the files in FolderName that match FileFilter and hands them to
 * LoadItems. LoadItems gives every item the shared placeholder image at index 0, records the
 * accepted paths in loadFileList_ and starts a BackgroundWorker on a copy of that list. The worker
 * fetches each thumbnail through GetThumbNail and passes it to SetThumbnail, which moves to the UI
 * thread and appends it to LargeImageList. Item positions and loadFileList_ positions must stay
 * aligned, because thumbnails are matched to items by index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using CutilDotNet.Util;
using CutilDotNet.Shell;

namespace utilUIDotNet.Controls
{
    public class ControlFileListView : ListView
    {
        /// <summary>
        /// Message sent by SetSpacing, with the icon spacing packed into its last argument.
        /// </summary>
        private const int LVM_SETICONSPACING = 4149;
        /// <summary>
        /// Minimum number of milliseconds between two thumbnail loads in OnIdle.
        /// </summary>
        const int ConstLoadImageDelay = 10;

        /// <summary>
        /// A handler fills text with the tooltip for file; LoadItems turns a null result into an
        /// empty string.
        /// </summary>
        public delegate void ToolTipChangedEventHandler(ControlFileListView item, string file, out string text);
        /// <summary>
        /// Called by LoadItems for each file; a false isValid leaves the file out of both Items and
        /// loadFileList_.
        /// </summary>
        public delegate void ValidateFileEventHandler(string file, out bool isValid);
        /// <summary>
        /// Raised from RunWorkerCompleted only when the worker finished without being cancelled.
        /// </summary>
        public event EventHandler OnLoadComplete;
        public event ToolTipChangedEventHandler OnSetToolTipText;
        public event ValidateFileEventHandler OnValidateFile;

        private int thumbNailSize_ = 95;
        /// <summary>
        /// Setting this replaces LargeImageList with a new, empty list of the new square size;
        /// images already loaded are not carried over.
        /// </summary>
        public int ThumbNailSize { get { return thumbNailSize_; } set { thumbNailSize_ = value; CreateImageList(); } }

        private Color thumbBorderColor_ = Color.Wheat;
        /// <summary>
        /// Read only by CreateDefaultThumb, which runs in the constructor.
        /// </summary>
        public Color ThumbBorderColor { get { return thumbBorderColor_; } set { thumbBorderColor_ = value; } }


        private BackgroundWorker myWorker_ = new BackgroundWorker();
        public bool IsLoading { get { return myWorker_.IsBusy; } }

        #region SetThumbnail Methods
        private delegate void SetThumbnailDelegate(int itemIndex, Image image);
        /// <summary>
        /// Next position in loadFileList_ that OnIdle loads; LoadItems resets it to 0.
        /// </summary>
        private int loadIndex_ = 0;

        private void SetThumbnail(int itemIndex, Image image)
        {
            // Keeps the image list from being touched while the control is being torn down.
            if (Disposing) return;
            if (InvokeRequired == true)
            {
                // this is worker thread
                SetThumbnailDelegate SetThumbnailHandler =
                    new SetThumbnailDelegate(SetThumbnail);
                // Invoke blocks the worker until the UI thread has added the image, so thumbnails
                // are appended in the order they were requested.
                this.Invoke(SetThumbnailHandler, new object[] { itemIndex, image });
            }
            else
            {
                // this is main thread! A cancelled run's image belongs to a list that was replaced.
                if (myWorker_.CancellationPending) return;
                LargeImageList.Images.Add(image);
                // The new image is always last, so its index is Count - 1; index 0 stays the
                // placeholder, which makes the first thumbnail index 1.
                int imageIndex = LargeImageList.Images.Count - 1;
                Items[itemIndex].ImageIndex = imageIndex;
            }
        }

        #endregion


        private bool canLoad_ = true;
        /// <summary>
        /// When false, assigning FolderName only stores the path and leaves the current items in
        /// place.
        /// </summary>
        public bool CanLoad { get { return canLoad_; } set { canLoad_ = value; } }

        /// <summary>
        /// Starts at the folder of the running executable.
        /// </summary>
        private string folderName_ = Path.GetDirectoryName(Application.ExecutablePath);
        [Browsable(false)]
        public string FolderName
        {
            get { return folderName_; }
            set
            {
                folderName_ = value;
                // Each assignment rescans the folder, even when the value is unchanged.
                if (this.CanLoad) ReLoadItems();
            }
        }

        /// <summary>
        /// Semicolon-separated patterns for ReLoadItems; "*.png;*.jpg", for example, makes two
        /// directory searches. Changing it does not reload by itself.
        /// </summary>
        private string fileFilter_ = "";
        [Browsable(false)]
        public string FileFilter { get { return fileFilter_; } set { fileFilter_ = value; } }



        private bool setSpacingDone = false;
        private Size spacing_;
        /// <summary>
        /// Clearing setSpacingDone makes WndProc apply the new spacing at the next matching window
        /// message.
        /// </summary>
        public Size Spacing { get { return spacing_; } set { spacing_ = value; setSpacingDone = false; } }

        private System.ComponentModel.IContainer components;

        public ControlFileListView()
        {
            Font = utilUI.Fonts.DefaultFont;
            CreateDefaultThumb();
            InitializeComponent();
            CreateImageList();

            // Adding the worker to components lets Dispose release it together with the container.
            components.Add(myWorker_);

            // Required for the CancelAsync call in LoadItems; without it, BackgroundWorker throws
            // on cancellation.
            myWorker_.WorkerSupportsCancellation = true;
            myWorker_.DoWork += new DoWorkEventHandler(bwLoadImages_DoWork);
            myWorker_.RunWorkerCompleted += new RunWorkerCompletedEventHandler(myWorker_RunWorkerCompleted);

            setSpacingDone = false;

            // Must exist before any LoadItems call, which clears it.
            loadFileList_ = new List<string>();
            // Assigned through the property so setSpacingDone is reset and the spacing is sent
            // once the window handles the message WndProc watches for.
            Spacing = new Size(5, 25);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (bmpDefaultThumb != null) bmpDefaultThumb.Dispose();
                if (myWorker_ != null)
                {
                    // Detaches both handlers so later worker runs or completions no longer reach
                    // this control.
                    myWorker_.DoWork -= new DoWorkEventHandler(bwLoadImages_DoWork);
                    myWorker_.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(myWorker_RunWorkerCompleted);
                }
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private List<string> loadFileList_;

        DateTime loadImageTime;

        Bitmap bmpDefaultThumb;


        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // The spacing is applied after base processing, and only once per Spacing assignment.
            // The flag is set before sending so the Refresh in SetSpacing does not re-enter this
            // branch.
            if (m.Msg == 0x000F && !setSpacingDone)
            {
                // first time after control visible anython
                setSpacingDone = true;

                SetSpacing(spacing_);
            }
        }

        void SetSpacing(Size spacing)
        {
            // The last argument packs the height into the high 16 bits and the width into the low
            // 16. With a tile size of 100 by 80 and the default spacing of 5 by 25, it is (80 +
            // 25) * 65536 + (100 + 5) = 6881385.
            API.SendMessage(this.Handle, LVM_SETICONSPACING, 0, ((this.TileSize.Height + spacing.Height) * 65536) + (this.TileSize.Width + spacing.Width));
            Refresh();
        }

        void CreateImageList()
        {
            ImageList imageList = new ImageList();
            imageList.ImageSize = new Size(thumbNailSize_, thumbNailSize_);
            imageList.ColorDepth = ColorDepth.Depth32Bit;
            imageList.TransparentColor = Color.White;

            // Replacing LargeImageList drops any images already loaded; item ImageIndex values are
            // not updated here.
            LargeImageList = imageList;
        }

        void CreateDefaultThumb()
        {
            bmpDefaultThumb = new Bitmap(thumbNailSize_, thumbNailSize_, PixelFormat.Format32bppRgb);
            Graphics graph = Graphics.FromImage(bmpDefaultThumb);
            // Subtracting one from the width and height keeps the 1-pixel border inside the
            // bitmap: at size 95 the rectangle spans pixels 0 to 94.
            Rectangle bounds = new Rectangle(0, 0, bmpDefaultThumb.Width - 1, bmpDefaultThumb.Height - 1);
            using (Brush brush = new SolidBrush(Color.White))
            {
                graph.FillRectangle(brush, bounds);
            }

            using (Pen pen = new Pen(thumbBorderColor_, 1.0f))
            {
                graph.DrawRectangle(pen, bounds);
            }
            graph.Dispose();
        }




        /// <summary>
        /// Loads at most one thumbnail per call, from loadFileList_[loadIndex_], and only when more
        /// than ConstLoadImageDelay ms have passed since the last attempt; the caller decides how
        /// often this runs. It runs on the UI thread, so SetThumbnail adds the image directly.
        /// </summary>
        public void OnIdle()
        {
            if (loadFileList_ != null)
            {
                if ((DateTime.Now - loadImageTime).TotalMilliseconds > ConstLoadImageDelay)
                {
                    if (loadIndex_ < loadFileList_.Count)
                    {
                        Image image = GetThumbNail(loadFileList_[loadIndex_]);
                        // A file without a thumbnail keeps the placeholder, and loadIndex_ still
                        // advances.
                        if (image != null)
                        {
                            SetThumbnail(loadIndex_, image);
                        }
                        loadIndex_++;
                    }
                    // The timestamp is refreshed even after the last file, so a finished list
                    // costs only the comparisons.
                    loadImageTime = DateTime.Now;
                }
            }
        }


        /// <summary>
        /// Runs on the UI thread after the worker stops.
        /// </summary>
        void myWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled run was replaced by a new list, which loads now.
            if (e.Cancelled)
            {
                // Starts on a fresh snapshot of loadFileList_, which LoadItems has already
                // refilled; OnLoadComplete fires only after that run ends without being cancelled.
                myWorker_.RunWorkerAsync(loadFileList_.ToArray());
                return;
            }
            if (OnLoadComplete != null)
            {
                OnLoadComplete(this, new EventArgs());
            }

        }


        /// <summary>
        /// Tries three sources in order and returns the first that yields a bitmap: the ELITEAPI
        /// bitmap handle, then the Windows thumbnail provider at thumbNailSize_ square, then the
        /// shell's large file icon. Returns null when all three fail. Called from the worker thread
        /// and from OnIdle.
        /// </summary>
        public Image GetThumbNail(string fileName)
        {
            Bitmap bitmap = null;

            IntPtr hBitmap = ELITEAPI.GetEliteFileBitmap(fileName);
            if (hBitmap != IntPtr.Zero)
            {
                bitmap = Bitmap.FromHbitmap(hBitmap);  // <- copy image, so DeleteObject can be used
                API.DeleteObject(hBitmap);
            }

            if (bitmap == null)
            {
                try
                {
                    // Exceptions here are swallowed, so a failing file falls through to the icon
                    // lookup.
                    bitmap = WindowsThumbnailProvider.GetThumbnailEx(fileName, thumbNailSize_, thumbNailSize_, ThumbnailOptions.None);
                }
                catch (Exception)
                { }
            }

            if (bitmap == null)
            {
                ShellAPI.SHFILEINFO info = new ShellAPI.SHFILEINFO();
                if (ShellAPI.SHGetFileInfo(fileName, 0, ref info, ShellAPI.cbFileInfo,
                    ShellAPI.SHGFI.ICON | ShellAPI.SHGFI.LARGEICON) != IntPtr.Zero)
                {
                    if (info.hIcon != IntPtr.Zero)
                    {
                        Icon icon = Icon.FromHandle(info.hIcon);
                        if (icon != null) bitmap = icon.ToBitmap();
                    }
                }
            }

            return bitmap;
        }

        void AddDefaultThumb()
        {
            LargeImageList.Images.Add(bmpDefaultThumb);
        }


        /// <summary>
        /// Runs on the worker thread over the array snapshot passed to RunWorkerAsync, so LoadItems
        /// clearing loadFileList_ does not disturb the loop. index counts files in order and so
        /// matches item positions.
        /// </summary>
        private void bwLoadImages_DoWork(object sender, DoWorkEventArgs e)
        {
            string[] fileList = (string[])e.Argument;

            Image im;

            int index = 0;
            foreach (string fileName in fileList)
            {
                // Checked before each file, so a cancelled run stops after at most one more
                // thumbnail.
                if (myWorker_.CancellationPending) break;
                im = GetThumbNail(fileName);
                SetThumbnail(index++, im);
            }
            // A cancelled run was for a replaced list: RunWorkerCompleted then starts the new one.
            e.Cancel = myWorker_.CancellationPending;
        }


        /// <summary>
        /// Must be called on the UI thread. If a run is in progress it is only asked to cancel,
        /// because RunWorkerAsync throws while the worker is busy; the completion handler then
        /// starts the run for this list.
        /// </summary>
        public void LoadItems(List<string> fileList)
        {
            if (myWorker_ != null && myWorker_.IsBusy)
            {
                myWorker_.CancelAsync();
            }

            string caption = "";

            // Stays true for every file when no OnValidateFile handler is attached.
            bool isValid = true;

            BeginUpdate();
            Items.Clear();

            LargeImageList.Images.Clear();

            // Paths are added back only for accepted files, which keeps loadFileList_[i] the path
            // of Items[i].
            loadFileList_.Clear();

            // load default icon at index 0
            AddDefaultThumb();

            foreach (string fileName in fileList)
            {
                if (OnValidateFile != null)
                {
                    OnValidateFile(fileName, out isValid);
                }
                if (!isValid) continue;

                ListViewItem item = Items.Add(Path.GetFileName(fileName));
                item.ImageIndex = 0; // default icon 
                item.Tag = fileName;

                if (OnSetToolTipText != null)
                {
                    OnSetToolTipText(this, fileName, out caption);
                }

                // A handler may return null; the item then gets an empty tooltip.
                if (caption == null) caption = "";

                item.ToolTipText = caption;

                loadFileList_.Add(fileName);
            }

            EndUpdate();



            // Resets OnIdle to the start of the new list.
            loadIndex_ = 0;
            loadImageTime = DateTime.Now;

            // The thumbnails load in the background; OnLoadComplete follows.
            if (!myWorker_.IsBusy)
            {
                myWorker_.RunWorkerAsync(loadFileList_.ToArray());
            }

        }


        /// <summary>
        /// Rebuilds the item list from FolderName and FileFilter. Files whose names start with "~"
        /// are skipped. Any exception from the directory scan is swallowed, so a missing or
        /// unreadable folder gives an empty or partial list rather than an error. The result is
        /// sorted with the default string comparer before LoadItems.
        /// </summary>
        public void ReLoadItems()
        {
            List<string> fileList = new List<string>();
            string[] patternList = fileFilter_.Split(';');

            try
            {
                // An empty or missing folder skips the scan and clears the view.
                if (folderName_.Length > 0 && Directory.Exists(folderName_))
                {
                    foreach (string pattern in patternList)
                    {
                        string[] files = Directory.GetFiles(folderName_, pattern);
                        foreach (string file in files)
                        {
                            if (!Path.GetFileName(file).StartsWith("~")) fileList.Add(file);
                        }
                    }
                }
            }
            catch
            {
            }
            fileList.Sort();
            LoadItems(fileList);
        }


        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
