/*
 * Moves or copies a set of files and folders on a background worker while the window shows an
 * animated title and a progress bar. The constructors turn their inputs into source/target pairs
 * in UnCompletedFilePath. Once the window loads, the worker takes pairs from the head of that list
 * one at a time, runs the hooks around the copy, and files each pair under CompleteFilePath or
 * ExceptionFilePath. When the worker finishes, the window sets DialogResult if it is modal and
 * closes otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ZalroLor.Methods;

namespace ZalroLor.Dialogs
{
    /// <summary>
    /// Holds a source path, its target path and the source's attributes, read once at construction.
    /// File.GetAttributes throws if the source doesn't exist, so every pair must name an existing
    /// file or folder.
    /// </summary>
    public class FilePathInfo
    {
        public static FilePathInfo[] GetRange(IEnumerable<string> srcs, IEnumerable<string> tags)
        {
            if (srcs == null || tags == null)
            {
                return new FilePathInfo[0];
            }

            var srcsCount = srcs.Count();
            var tagsCount = tags.Count();

            if (srcsCount <= 0 || tagsCount <= 0)
            {
                return new FilePathInfo[0];
            }

            // Pairs are matched by position and the longer sequence is cut short, e.g. 5 sources
            // and 3 targets give 3 pairs.
            var count = srcsCount <= tagsCount ? srcsCount : tagsCount;

            var items = new FilePathInfo[count];
            

            for (int i = 0; i < count; i++)
            {
                items[i] = new FilePathInfo(srcs.ElementAt(i), tags.ElementAt(i));
            }
            return items;
        }

        public FilePathInfo(string src, string tag)
        {
            this.Source = src;
            this.Target = tag;
            this.Attributes = File.GetAttributes(src);
        }

        public string Source { get; set; }
        public string Target { get; set; }

        public FileAttributes Attributes { get; private set; }
    }

    /// <summary>
    /// RemoveFolderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RemoveFolderWindow : Window
    {
        /// <summary>
        /// Default hooks: before returns true to go ahead, moving returns false so the built-in
        /// copy runs, and later returns true. The error hook returns false, so a failed pair lands
        /// in ExceptionFilePath.
        /// </summary>
        private static Func<FilePathInfo,bool> _DefaultMoveBefore = new Func<FilePathInfo, bool>((p) => { return true; });
        private static Func<FilePathInfo,bool> _DefaultMoveing = new Func<FilePathInfo, bool>((p) => { return false; });
        private static Func<FilePathInfo,bool> _DefaultMoveLater= new Func<FilePathInfo, bool>((p) => { return true; });
        private static Func<FilePathInfo, Exception, bool> _DefaultMoveError = new Func<FilePathInfo, Exception, bool>((p,ex) => { return false; });

        /// <summary>
        /// These run on the worker thread, so they must not touch UI elements directly.
        /// DefaultMoveTagerPath, when set, replaces each pair's Target just before that pair is
        /// processed.
        /// </summary>
        public Func<FilePathInfo, bool> DefaultMoveBefore;
        public Func<FilePathInfo, bool> DefaultMoveing;
        public Func<FilePathInfo, bool> DefaultMoveLater;
        public Func<FilePathInfo, string> DefaultMoveTagerPath;
        public Func<FilePathInfo, Exception, bool> DefaultMoveError;

        private RemoveFolderWindow()
        {

            this.DefaultMoveBefore = _DefaultMoveBefore;
            this.DefaultMoveing = _DefaultMoveing;
            this.DefaultMoveLater = _DefaultMoveLater;
            this.DefaultMoveError = _DefaultMoveError;

            this.ExceptionFilePath = new List<FilePathInfo>();
            this.CompleteFilePath = new List<FilePathInfo>();

            this.UnCompletedFilePath = new List<FilePathInfo>();

            // Defaults: move rather than copy, don't overwrite existing targets, and allow closing
            // while the worker is busy.
            this.MoveOrCopy = true;
            this.IsCover = false;
            this.IsClose = true;
           
            this.TitleText = "正在迁移重要目录文件";
            this.InitializeComponent();
        }

        public RemoveFolderWindow(string sourceFolderFullName, string tagerFolderFullName, SearchOption searchOption = SearchOption.AllDirectories)
            :this()
        {
            try
            {
                // Normalised to end in exactly one backslash, so cutting off its length leaves the
                // relative part, e.g. C:\a\b\ against C:\a\b\c\x.txt leaves c\x.txt.
                string souDirFullPath = System.IO.Path.GetFullPath(sourceFolderFullName).TrimEnd('\\') + @"\";
                if(!Directory.Exists(souDirFullPath))
                {
                    throw new Exception("源文件夹不存在");
                }
                if (!Directory.Exists(tagerFolderFullName))
                {
                    this.CreateDirectory(tagerFolderFullName, new DirectoryInfo(souDirFullPath));
                }

                string tagDirFullPath = System.IO.Path.GetFullPath(tagerFolderFullName).TrimEnd('\\') + @"\";

                if (!System.IO.Path.IsPathRooted(souDirFullPath) || !System.IO.Path.IsPathRooted(tagDirFullPath))
                {
                    throw new Exception("路径不正确");
                }
                // GetPathRoot equals the whole path only for a drive root such as C:\, which is
                // refused on either side.
                if (System.IO.Path.GetPathRoot(souDirFullPath) == souDirFullPath || System.IO.Path.GetPathRoot(tagDirFullPath) == tagDirFullPath)
                {
                    throw new Exception("不支持磁盘根目录");
                }

                // Identical source and target leave the list empty, so the worker finishes at
                // once.
                if (souDirFullPath != tagDirFullPath)
                {
                    var srcDirs = new List<string>(System.IO.Directory.GetDirectories(souDirFullPath, "*.*", searchOption));
                    // The root folder goes first, so its entry is processed before anything under
                    // it. Each folder entry is followed by its own files.
                    srcDirs.Insert(0, souDirFullPath);

                    this.SetListCapacity(srcDirs.Count * 10);
                    int srcPathLength = souDirFullPath.Length;
                    foreach (var dirPath in srcDirs)
                    {
                        this.UnCompletedFilePath.Add(new FilePathInfo(dirPath, tagDirFullPath + dirPath.Substring(srcPathLength)));
                        var files = System.IO.Directory.GetFiles(dirPath);
                        this.UnCompletedFilePath.AddRange(FilePathInfo.GetRange(files, files.Select((s) => { return tagDirFullPath + s.Substring(srcPathLength); })));
                    }
                }
            }
            catch (Exception ex)
            {
                // The half-built window is closed before the exception is passed on to the caller.
                this.Close();
                throw ex;
            }
        }

        public RemoveFolderWindow( string[] srcFileFullNames, string[] tagerFileFullNames)
            : this()
        {
            this.SetListCapacity(srcFileFullNames.Length);
            this.UnCompletedFilePath.AddRange(FilePathInfo.GetRange(srcFileFullNames, tagerFileFullNames));
        }

        public RemoveFolderWindow(string[] srcFileFullNames, Func<FilePathInfo, string> defaultMoveTagerPath)
            : this()
        {
            if (defaultMoveTagerPath == null)
            {
                throw new Exception("无效参数");
            }
            this.SetListCapacity(srcFileFullNames.Length);
            // Each source is paired with itself as a placeholder target. The callback sets the
            // real target on the worker thread before each pair is processed.
            this.UnCompletedFilePath.AddRange(FilePathInfo.GetRange(srcFileFullNames, srcFileFullNames));
            this.DefaultMoveTagerPath = defaultMoveTagerPath;
        }

        public RemoveFolderWindow( string[] srcFileFullNames, string tagerFolderFullName)
            :this()
        {
            try
            {
                string tagDirFullPath = System.IO.Path.GetFullPath(tagerFolderFullName) + @"\";
                this.UnCompletedFilePath.AddRange(FilePathInfo.GetRange(srcFileFullNames, srcFileFullNames.Select((s) => { return tagDirFullPath + System.IO.Path.GetFileName(s); })));
            }
            catch (Exception ex)
            {
                throw new Exception("无效路径:" + ex.Message);
            }
        }

        public List<FilePathInfo> ExceptionFilePath { get; private set; }
        public List<FilePathInfo> CompleteFilePath { get; private set; }
        public List<FilePathInfo> UnCompletedFilePath { get; private set; }
        public string TitleText { get; set; }

        public bool MoveOrCopy { get; set; }
        public bool IsCover { get; set; }
        public bool IsClose { get; set; }

        /// <summary>
        /// Must run before the lists are filled, since setting Capacity below Count throws.
        /// </summary>
        private void SetListCapacity(int capacity)
        {
            this.ExceptionFilePath.Capacity = capacity;
            this.CompleteFilePath.Capacity = capacity;
            this.UnCompletedFilePath.Capacity = capacity;
        }

        DispatcherTimer _timer = new DispatcherTimer();

        BackgroundWorker _removeThread = new BackgroundWorker();


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this._timer = new DispatcherTimer();
            this._timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            this._timer.Tick += new EventHandler(Timer_Tick);
            this._timer.Start();
            
            this._removeThread.WorkerSupportsCancellation = true;
            this._removeThread.WorkerReportsProgress = true;
            this._removeThread.DoWork += new DoWorkEventHandler(RemoveThread_DoWork);
            this._removeThread.ProgressChanged += new ProgressChangedEventHandler(RemoveThread_ProgressChanged);
            this._removeThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RemoveThread_RunWorkerCompleted);
            // The window passes itself as the worker's argument, so the work starts only once the
            // window has loaded.
            this._removeThread.RunWorkerAsync(this);
           
        }


        /// <summary>
        /// A close while the worker is busy goes through only when IsClose is true; otherwise a
        /// warning is shown and the close is cancelled. When the worker is idle, closing always
        /// proceeds.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_removeThread.IsBusy)
            {
                if (this.IsClose)
                {
                    e.Cancel = false;
                }
                else
                {
                    MsgBox.Show(null, "正在处理重要事情，不能关闭!", System.Windows.MessageBoxImage.Exclamation);
                    e.Cancel = true;
                }
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            this._timer.Stop();
            if (this._removeThread.IsBusy)
            {
                // Cancellation is only a request, checked between pairs, so the pair in progress
                // finishes first.
                this._removeThread.CancelAsync();
            }
            this._removeThread.Dispose();
        }

        private void RemoveThread_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(1000);
            var currWindow = e.Argument as RemoveFolderWindow;
            // The total is fixed up front, so the percentage uses the original count, e.g. pair 3
            // of 8 reports 300/8 = 37. An empty list never enters the loop.
            var totalCount = currWindow.UnCompletedFilePath.Count;
            int i = 0;
            //移动文件
            while (currWindow.UnCompletedFilePath.Count > 0 && !_removeThread.CancellationPending)
            {
                var isOk = true;

                // The head is removed only after it has been filed, so after a cancel
                // UnCompletedFilePath holds exactly the pairs not yet processed.
                var fpInfo = currWindow.UnCompletedFilePath[0];

                //目标位置动态获取
                try
                {
                    if (this.DefaultMoveTagerPath != null)
                    {
                        fpInfo.Target = this.DefaultMoveTagerPath(fpInfo);
                    }

                    // The copy runs only when the before hook agrees and the moving hook did not
                    // handle the pair itself. The later hook runs either way, and its result is
                    // ignored.
                    if (this.DefaultMoveBefore(fpInfo) && !this.DefaultMoveing(fpInfo))
                    {
                        this.CopyFile(fpInfo);
                    }
                    this.DefaultMoveLater(fpInfo);
                }
                catch (Exception ex)
                {
                    // Any exception from a hook or from the copy goes to the error hook, whose
                    // result decides whether the pair still counts as complete.
                    isOk = this.DefaultMoveError(fpInfo, ex);
                }

                if (isOk)
                {
                    currWindow.CompleteFilePath.Add(fpInfo);
                }
                else
                {
                    currWindow.ExceptionFilePath.Add(fpInfo);
                }

                currWindow.UnCompletedFilePath.RemoveAt(0);
                _removeThread.ReportProgress(++i * 100 / totalCount);
            }
            e.Result = true;
        }

        private void RemoveThread_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.mainProgressBar.Value = e.ProgressPercentage;

        }

        private void RemoveThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // DialogResult can only be set on a window shown with ShowDialog, so a modeless window
            // is closed directly.
            if (WindowInvolved.IsModelWindow(this))
            {
                this.DialogResult = true;
            }
            else
            {
                this.Close();
            }
        }

        private void CopyFile(FilePathInfo fpInfo)
        {
            // A folder entry is recreated at the target even when moving, and its contents are
            // handled by their own entries.
            if ((fpInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
            {
                this.CreateDirectory(fpInfo.Target, new DirectoryInfo(fpInfo.Source));

            }
            else
            {
                var targetParentDirPath = System.IO.Path.GetDirectoryName(fpInfo.Target);
                // A missing parent folder is created with the source parent's metadata, which
                // covers pairs that had no folder entry of their own.
                if (!Directory.Exists(targetParentDirPath))
                {
                    var parentDirPath = System.IO.Path.GetDirectoryName(fpInfo.Source);
                    this.CreateDirectory(targetParentDirPath,new DirectoryInfo(parentDirPath));
                }

                if (MoveOrCopy)
                {
                    // File.Move won't replace an existing file, so with IsCover the old target is
                    // deleted first. Without IsCover, an existing target makes Move throw into the
                    // error hook.
                    if (this.IsCover && File.Exists(fpInfo.Target))
                    {
                        File.Delete(fpInfo.Target);
                    }
                    File.Move(fpInfo.Source, fpInfo.Target);
                }
                else
                {
                    File.Copy(fpInfo.Source, fpInfo.Target, this.IsCover);
                }
                
            }
           
        }
        /// <summary>
        /// Creates the folder and grants the current Windows user full control over it. It then
        /// copies the six timestamps and the file id from the given folder.
        /// </summary>
        private void CreateDirectory(string dirPath, DirectoryInfo dirInfo)
        {
            Directory.CreateDirectory(dirPath);
            DirectorySecurity sec = Directory.GetAccessControl(dirPath);
            sec.AddAccessRule(new FileSystemAccessRule(WindowsIdentity.GetCurrent().Name, FileSystemRights.FullControl, AccessControlType.Allow));
            Directory.SetAccessControl(dirPath, sec);

            Directory.SetCreationTime(dirPath, dirInfo.CreationTime);
            Directory.SetCreationTimeUtc(dirPath, dirInfo.CreationTimeUtc);
            Directory.SetLastAccessTime(dirPath, dirInfo.LastAccessTime);
            Directory.SetLastAccessTimeUtc(dirPath, dirInfo.LastAccessTimeUtc);
            Directory.SetLastWriteTime(dirPath, dirInfo.LastWriteTime);
            Directory.SetLastWriteTimeUtc(dirPath, dirInfo.LastWriteTimeUtc);

            //设置文件id
            FileHelper.SetFileId(dirPath, FileHelper.GetFileId(dirInfo.FullName));

        }


        int count = 0;
        /// <summary>
        /// Appends 0 to 10 dots to the title in turn every half second; count resets once it passes
        /// 10.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (count > 10)
            {
                count = 0;
            }
            this.mainText.Text = TitleText + new string('.', count++);
        }



    }
}
