/*
 * Shows the image files of one folder as thumbnails grouped by the day they were last written,
 * newest day first, and tracks which images are ticked. Setting ImageDirectory runs
 * ImagesDirectoryPropertyChanged, which resets the shown state, picks a thumbnail cache folder
 * under the temp path, fills ImageGallery from disk or from a gallery kept in _cacheDictionary,
 * and then starts the FileSystemWatcher. Watcher callbacks run off the UI thread, so each one
 * hands its gallery change to the Dispatcher. Thumbnails are queued on an ImageThumbnailLoader,
 * which calls DefaultLoadingMethod to read or write cache files. The window's Closed event ends
 * the loader and the watcher.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ZalroLor.BaseType;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using ZalroLor.Dialogs;
using ZalroLor.Controls.Properties;
using ZalroLor.Methods;
using System.Drawing.Imaging;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace ZalroLor.Controls
{
    /// <summary>
    /// ImageStore.xaml 的交互逻辑
    /// </summary>
    public partial class ImageStore : UserControl
    {
        /// <summary>
        /// No PropertyChangedCallback is given in any metadata; change handling for ImageDirectory,
        /// DirectorySearchOption and ImageTypeFilter comes from the DependencyPropertyDescriptor
        /// subscriptions made in UserControl_Initialized.
        /// </summary>
        public static readonly DependencyProperty ImageDirectoryProperty = DependencyProperty.RegisterAttached("ImageDirectory", typeof(string), typeof(ImageStore), new PropertyMetadata(String.Empty));
        public static readonly DependencyProperty ImageTypeFilterProperty = DependencyProperty.RegisterAttached("ImageTypeFilter", typeof(string), typeof(ImageStore), new PropertyMetadata(String.Empty));
        public static readonly DependencyProperty DirectorySearchOptionProperty = DependencyProperty.RegisterAttached("DirectorySearchOption", typeof(SearchOption), typeof(ImageStore), new PropertyMetadata(SearchOption.TopDirectoryOnly));
        public static readonly DependencyProperty ThumbnailSizeProperty = DependencyProperty.RegisterAttached("ThumbnailSize", typeof(Size), typeof(ImageStore), new PropertyMetadata(new Size(100, 100)));
        public static readonly DependencyProperty IsUnfoldProperty = DependencyProperty.RegisterAttached("IsUnfold", typeof(bool), typeof(ImageStore), new PropertyMetadata(false));
        /// <summary>
        /// The default value is one collection created at registration, so every instance reads
        /// that same object until ImageGallery is assigned. Reset assigns null and
        /// ImagesDirectoryPropertyChanged assigns a new or cached collection.
        /// </summary>
        internal static readonly DependencyProperty ImageGalleryProperty = DependencyProperty.RegisterAttached("ImageGallery", typeof(ObservableCollection<DateGroupImageInfo>), typeof(ImageStore), new PropertyMetadata(new ObservableCollection<DateGroupImageInfo>()));

        /// <summary>
        /// Guards the one-time Closed subscription in UserControl_Loaded.
        /// </summary>
        private bool _isOnces = false;
        /// <summary>
        /// Folder the thumbnails of the current directory are cached in. Empty means there is none;
        /// it is cleared by Reset and set by CreateThumbnailCacheDirectory.
        /// </summary>
        private string _cacheDirPath = "";
        /// <summary>
        /// Lower-case extensions with their leading dot, matched against Path.GetExtension.
        /// ImageTypeFilterPropertyChanged turns "*.jpg" into ".jpg".
        /// </summary>
        private string[] _extensionFilter = ImageInfo.ImageExtension;
        /// <summary>
        /// Filled and emptied by the check box handlers and emptied by Reset. SetImageSelection
        /// does not touch it.
        /// </summary>
        private ObservableCollection<ImageInfo> _imagesSelected = new ObservableCollection<ImageInfo>();
        /// <summary>
        /// Replaced in InitField only when it is null or stopped.
        /// </summary>
        private ImageThumbnailLoader _imageLoader;
        /// <summary>
        /// One watcher is reused for every folder. ListenImagesDirectory moves its Path, and Reset
        /// turns its events off.
        /// </summary>
        private FileSystemWatcher _fileWatcher = new FileSystemWatcher();


        /// <summary>
        /// Shared by Created and Changed for the one-second window, kept per file path.
        /// </summary>
        private ConcurrentDictionary<string, DateTime> lastFileNameChangedTime = new ConcurrentDictionary<string, DateTime>();

        /// <summary>
        /// Keys are ImageDirectory exactly as it was set, not normalised, so lookups compare
        /// Path.GetFullPath of each key. The capacity of 2 is only the starting size.
        /// </summary>
        private Dictionary<string, ObservableCollection<DateGroupImageInfo>> _cacheDictionary=new Dictionary<string, ObservableCollection<DateGroupImageInfo>>(2);
        /// <summary>
        /// Raised by the check box handlers with one added or removed item, and by Reset with every
        /// item that was selected.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;
        /// <summary>
        /// Raised when loading a folder throws and when the watcher reports an error.
        /// </summary>
        public event ErrorEventHandler ImageDirectoryErrored;

        /// <summary>
        /// 存储影像及按日期分类的容器
        /// </summary>
        internal ObservableCollection<DateGroupImageInfo> ImageGallery
        {
            get { return (ObservableCollection<DateGroupImageInfo>)GetValue(ImageGalleryProperty); }
            set { SetValue(ImageGalleryProperty, value); }
        }

        /// <summary>
        /// 是否按日期分组
        /// </summary>
        public bool IsUnfold
        {
            get { return (bool)GetValue(IsUnfoldProperty); }
            set { SetValue(IsUnfoldProperty, value); }
        }

        /// <summary>
        /// 被选择的文件
        /// </summary>
        public ObservableCollection<ImageInfo> ImagesSelected
        {
            // Returns the live collection, so the caller sees later changes.
            get { return _imagesSelected; }
            private set { _imagesSelected = value; }
        }

        /// <summary>
        /// 文件目录路径
        /// </summary>
        public string ImageDirectory
        {
            get { return (string)GetValue(ImageDirectoryProperty); }
            set { SetValue(ImageDirectoryProperty, value); }
        }

        /// <summary>
        /// 文件类型筛选如"*.jpg|*.exe"
        /// </summary>
        public string ImageTypeFilter
        {
            get { return (string)GetValue(ImageTypeFilterProperty); }
            set { SetValue(ImageTypeFilterProperty, value); }
        }

        /// <summary>
        /// 目录搜索类型
        /// </summary>
        public SearchOption DirectorySearchOption
        {
            get { return (SearchOption)GetValue(DirectorySearchOptionProperty); }
            set { SetValue(DirectorySearchOptionProperty, value); }
        }

        /// <summary>
        /// 指定缩略图大小
        /// </summary>
        public Size ThumbnailSize
        {
            get { return (Size)GetValue(ThumbnailSizeProperty); }
            set { SetValue(ThumbnailSizeProperty, value); }
        }

        /// <summary>
        /// 是否启用缓存
        /// </summary>
        public bool CacheEnable { get; set; }


        public ImageStore()
        {
            this.InitializeComponent();
            // Bindings that name no source resolve against the control's own properties.
            this.DataContext = this;
        }

        /// <summary>
        /// 用文件路径指定要选择的影像(仅限于当前目录)
        /// </summary>
        /// <param name="fullName"></param>
        public void SelectImage(string fullName)
        {
            // GetImageInfo gives null for a path not in the gallery. The array then holds a null,
            // which OfType drops, so an unknown path changes nothing.
            SelectImage(new ImageInfo[] { GetImageInfo(fullName) });
        }

        /// <summary>
        /// 用文件路径指定要取消选择的影像(仅限于当前目录)
        /// </summary>
        /// <param name="fullName"></param>
        public void UnSelectImage(string fullName)
        {
            UnSelectImage(new ImageInfo[] { GetImageInfo(fullName) });
        }

        /// <summary>
        /// 指定要选择的影像(仅限本目录)
        /// </summary>
        /// <param name="imgInfo"></param>
        public void SelectImage(ImageInfo[] imgInfo)
        {
            // Only the IsSelected flag of each ImageInfoEx is set here.
            SetImageSelection(imgInfo, true);
        }

        /// <summary>
        /// 指定要取消选择的影像(仅限本目录)
        /// </summary>
        /// <param name="imgInfo"></param>
        public void UnSelectImage(ImageInfo[] imgInfo)
        {
            SetImageSelection(imgInfo, false);
        }

        /// <summary>
        /// reLoaderAll drops every kept gallery. Otherwise only the entries whose full path equals
        /// the current folder are dropped, so other kept folders stay as they were.
        /// </summary>
        public void ReLoader(bool reLoaderAll = false)
        {
            // Drops the cached gallery of this folder (or of every folder), so that showing the
            // folder again below, and later the others, loads it from the disk.
            if (reLoaderAll)
            {
                _cacheDictionary.Clear();
            }
            else if (Directory.Exists(ImageDirectory))
            {
                var fullPath = Path.GetFullPath(ImageDirectory);
                // The keys are copied with ToArray first, because removing entries while
                // enumerating the live key collection would throw.
                foreach (var key in _cacheDictionary.Keys.Where(c => Path.GetFullPath(c) == fullPath).ToArray())
                {
                    _cacheDictionary.Remove(key);
                }
            }
            // Runs the full directory change: it clears the selection and the watcher, then loads
            // the folder again from disk and keeps it anew when CacheEnable is set.
            ImagesDirectoryPropertyChanged(this, EventArgs.Empty);
        }


        /// <summary>
        /// Handles each path by the rule: known and on disk means reload its thumbnail; known and
        /// gone means remove it; unknown, on disk and with a matching extension means add it. An
        /// unknown path that is missing is ignored. Paths must equal FullName exactly to count as
        /// known.
        /// </summary>
        public void ReLoader(string[] searchPaths)
        {
            foreach (var path in searchPaths)
            {
                var imgInfo = GetImageInfo(path);
                if (imgInfo != null)
                {
                    if (File.Exists(path))
                    {
                        ReLoadImage(imgInfo);
                    }
                    else
                    {
                        RemoveImage(imgInfo);
                    }
                }
                else if (File.Exists(path) && ExistExtension(Path.GetExtension(path)))
                {
                    AddImage(new ImageInfoEx(path));
                }
            }
        }


        /// <summary>
        /// Called once, from UserControl_Initialized; calling it again would subscribe the handlers
        /// a second time.
        /// </summary>
        private void InitField()
        {
            // The watcher takes every file, because _extensionFilter can hold several extensions
            // and each handler checks them itself. FileName raises create, delete and rename
            // events; LastWrite raises Changed.
            _fileWatcher.Filter = "*.*";
            _fileWatcher.IncludeSubdirectories = DirectorySearchOption == SearchOption.AllDirectories;
            _fileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;

            _fileWatcher.Created += fileWatcher_Created;
            _fileWatcher.Changed += fileWatcher_Changed;
            _fileWatcher.Deleted += fileWatcher_Deleted;
            _fileWatcher.Error += fileWatcher_Error;
            _fileWatcher.Renamed += fileWatcher_Renamed;

            if (_imageLoader == null || _imageLoader.IsStop)
            {
                // The loader is built with a fixed 256 by 256 size, and DefaultLoadingMethod is
                // the loader's delegate for producing each thumbnail.
                _imageLoader = new ImageThumbnailLoader(new Size(256, 256), 5);
                _imageLoader.DefaultLoadingMothed = DefaultLoadingMethod;
            }
        }


        /// <summary>
        /// Once ImageGallery is null, AddImage, RemoveImage and ReLoadImage do nothing, so watcher
        /// work still queued on the Dispatcher cannot reach the next folder's gallery.
        /// </summary>
        private void Reset()
        {
            ImageGallery = null;
            _cacheDirPath = "";
            _fileWatcher.EnableRaisingEvents = false;
            lastFileNameChangedTime.Clear();
            // The selection belongs to the gallery shown. The check boxes of a cached gallery add
            // its selected images again when it is shown.
            if (_imagesSelected.Count > 0)
            {
                // The items are copied before Clear so the event can still carry them as removed.
                var unSelected = _imagesSelected.ToArray();
                _imagesSelected.Clear();
                if (SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionChangedEventArgs(Selector.SelectionChangedEvent, unSelected, new ImageInfo[0]));
                }
            }
        }

        /// <summary>
        /// Called only from Window_Closed.
        /// </summary>
        private void Dispose()
        {
            _imageLoader.Dispose();
            _fileWatcher.EnableRaisingEvents = false;
            _fileWatcher.Dispose();
            // The descriptors hold this control through its handlers until they are removed.
            DependencyPropertyDescriptor.FromProperty(ImageDirectoryProperty, typeof(ImageStore)).RemoveValueChanged(this, ImagesDirectoryPropertyChanged);
            DependencyPropertyDescriptor.FromProperty(DirectorySearchOptionProperty, typeof(ImageStore)).RemoveValueChanged(this, DirectorySearchOptionPropertyChanged);
            DependencyPropertyDescriptor.FromProperty(ImageTypeFilterProperty, typeof(ImageStore)).RemoveValueChanged(this, ImageTypeFilterPropertyChanged);
        }

        /// <summary>
        /// The caller must have set ImageGallery first; when it is null nothing is loaded. Reading
        /// the folder's access control throws when the folder cannot be read, and the catch below
        /// reports that.
        /// </summary>
        private void LoadImageDirectory()
        {
            try
            {
                string workDir = ImageDirectory;
                if (IsNullImageGallery() || !Directory.Exists(workDir) || Directory.GetAccessControl(workDir) == null)
                {
                    return;
                }
                // DirectorySearchOption decides whether subfolders are searched. Only files whose
                // extension is in _extensionFilter are kept.
                string[] files = Directory.GetFiles(workDir, "*.*", DirectorySearchOption).Where(c => ExistExtension(Path.GetExtension(c))).ToArray();

                foreach (string filePath in files)
                {
                    ImageInfoEx img = new ImageInfoEx(filePath);
                    AddImage(img);
                }
                // This query is deferred, so each ElementAt below sorts the current ImageGallery
                // again. Move never changes which groups it holds, so every pass yields the same
                // order.
                var newGallery = ImageGallery.OrderByDescending(c => c.GroupName);
                int total = newGallery.Count();
                for (int i = 0; i < total; i++)
                {
                    var grp = newGallery.ElementAt(i);
                    int index = ImageGallery.IndexOf(grp);
                    // Each group is moved into its sorted place. Example: [1 Mar, 3 Mar] sorts to
                    // [3 Mar, 1 Mar]; at i = 0, 3 Mar sits at index 1, so Move(1, 0) swaps them.
                    if (index != i)
                    {
                        ImageGallery.Move(index, i);
                    }
                }

            }
            catch (System.Exception ex)
            {
                // A folder or file that cannot be read leaves the gallery partial or empty, and
                // the host is told.
                if (ImageDirectoryErrored != null)
                {
                    ImageDirectoryErrored(this, new ErrorEventArgs(ex));
                }
            }
        }

        /// <summary>
        /// Cache files are named by the source's file name only. An empty result means regenerate,
        /// and it is also returned with no cache folder and on any error.
        /// </summary>
        private string GetThumbnailCachePath(string fileFullPath)
        {
            try
            {
                if (string.IsNullOrEmpty(_cacheDirPath))
                {
                    return "";
                }
                string fileName = Path.GetFileName(fileFullPath);
                string cacheFullPath = Path.Combine(_cacheDirPath, fileName);
                // A cache file is taken as current only when its last write time equals the
                // source's. A missing cache file gives File.GetLastWriteTime's fixed default time,
                // which does not match, so the result is empty.
                DateTime sourceFileWriteTime = File.GetLastWriteTime(fileFullPath);
                DateTime cacheFileWriteTime = File.GetLastWriteTime(cacheFullPath);
                if (sourceFileWriteTime == cacheFileWriteTime)
                {
                    return cacheFullPath;
                }
                return "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// The cache folder under the temp path is named by the id FileHelper.GetFileId gives for
        /// the folder, and zero is treated as failure. On any failure _cacheDirPath stays empty, so
        /// thumbnails are neither read from nor written to a cache.
        /// </summary>
        private void CreateThumbnailCacheDirectory(string fullPath)
        {
            try
            {
                long fileId = FileHelper.GetFileId(fullPath);
                if (fileId == 0)
                {
                    throw new Exception();
                }
                string tempPath = Path.GetTempPath();
                string thumbnailCacheFullPath = Path.Combine(tempPath, fileId.ToString());
                if (!Directory.Exists(thumbnailCacheFullPath))
                {
                    Directory.CreateDirectory(thumbnailCacheFullPath);
                }
                _cacheDirPath = thumbnailCacheFullPath;

            }
            catch
            {

            }
        }


        /// <summary>
        /// 设置影像是否为选择状态
        /// </summary>
        /// <param name="imgInfo"></param>
        /// <param name="isSelected"></param>
        private void SetImageSelection(ImageInfo[] imgInfo, bool isSelected)
        {
            // A null array does nothing, and null elements and elements that are not ImageInfoEx
            // are skipped by OfType.
            if (imgInfo == null)
            {
                return;
            }

            // All is used as a loop: the lambda always returns true, so every element is visited.
            imgInfo.OfType<ImageInfoEx>().All(c =>
            {
                c.IsSelected = isSelected;
                return true;
            });
        }

        #region 数据处理

        #region 容器基础方法

        /// <summary>
        /// 影像容器是否为空
        /// </summary>
        /// <returns></returns>
        private bool IsNullImageGallery()
        {
            return ImageGallery == null;

        }

        /// <summary>
        /// 检查正在加载的影像类型是否符合指定类型
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        private bool ExistExtension(string extension)
        {
            // Path.GetExtension includes the dot and gives an empty string for a name with no
            // extension, which matches no entry.
            return _extensionFilter.Contains(extension.ToLower());
        }

        #endregion

        #region 影像基础方法

        /// <summary>
        /// 按照影像的修改日期为键
        /// </summary>
        /// <param name="imgInfoEx"></param>
        /// <returns></returns>
        private DateTime GetImageGroupName(ImageInfoEx imgInfoEx)
        {
            // Only the date part is kept, so every file written on the same day falls into one
            // group.
            return imgInfoEx.LastWriteTime.Date;
        }

        /// <summary>
        /// 添加影像分组(不推荐使用,影响效率)
        /// </summary>
        /// <param name="newImgGroup"></param>
        private void AddImageGroup(DateGroupImageInfo newImgGroup)
        {
            if (IsNullImageGallery())
            {
                return;
            }
            // An existing group with the same day takes the new items. Otherwise the new group
            // goes before the first older group, which keeps the order newest first. Example: [5
            // Mar, 2 Mar] with 3 Mar stops at index 1 and gives [5 Mar, 3 Mar, 2 Mar].
            var newGroup = ImageGallery.FirstOrDefault(c => c.GroupName == newImgGroup.GroupName);
            if (newGroup == null)
            {
                int index = 0;
                for (index = 0; index < ImageGallery.Count; index++)
                {
                    if (ImageGallery[index].GroupName < newImgGroup.GroupName)
                    {
                        break;
                    }
                }
                ImageGallery.Insert(index, newImgGroup);
            }
            else
            {
                foreach (var item in newImgGroup.Values)
                {
                    newGroup.Values.Add(item);
                }
            }

        }

        /// <summary>
        /// 获取与ImageInfoEx对象对应的影像组
        /// </summary>
        /// <param name="imgInfoEx"></param>
        /// <returns></returns>
        private DateGroupImageInfo ExistImageGroup(ImageInfoEx imgInfoEx)
        {
            if (IsNullImageGallery())
            {
                return null;
            }
            var groupName = GetImageGroupName(imgInfoEx);
            return ImageGallery.FirstOrDefault(c => c.GroupName == groupName);
        }

        /// <summary>
        /// 添加影像源
        /// </summary>
        /// <param name="imgInfoEx"></param>
        /// <returns></returns>
        private void AddImage(ImageInfoEx imgInfoEx)
        {
            // An image already in the gallery is not added a second time.
            if (imgInfoEx != null && ImageContains(imgInfoEx))
            {
                return;
            }

            // When the item asks for its default thumbnail, it is queued on _imageLoader once and
            // null is returned, so nothing is shown until the loader produces one.
            imgInfoEx.DefaultThumbnailPredicate = sender =>
            {
                if (!_imageLoader.Contains(sender))
                {
                    _imageLoader.Add(sender);
                }
                return null;
            };
            // The group is found by the day of the item's LastWriteTime.
            var group = ExistImageGroup(imgInfoEx);
            if (group == null)
            {
                AddImageGroup(new DateGroupImageInfo(GetImageGroupName(imgInfoEx), new ImageInfoEx[] { imgInfoEx }));
            }
            else
            {
                group.Values.Add(imgInfoEx);
            }
        }

        /// <summary>
        /// 删除影像源
        /// </summary>
        /// <param name="imgInfoEx"></param>
        /// <returns></returns>
        private void RemoveImage(ImageInfoEx imgInfoEx)
        {
            // The group is found by the day of the item's LastWriteTime. A group left empty stays
            // in ImageGallery.
            if (ImageContains(imgInfoEx))
            {
                var group = ExistImageGroup(imgInfoEx);
                if (group != null)
                {
                    group.Values.Remove(imgInfoEx);
                }
            }
        }
        /// <summary>
        /// 重载影像
        /// </summary>
        /// <param name="imgInfoEx"></param>
        /// <returns></returns>
        private void ReLoadImage(ImageInfoEx imgInfoEx)
        {

            if (ImageContains(imgInfoEx))
            {
                // DefaultLoadingMethod sees this flag and skips the cache, so a fresh thumbnail is
                // made from the file.
                imgInfoEx.ReLoadThumbnail = true;
            }
        }

        /// <summary>
        /// 影像容器是否已存在这个对象
        /// </summary>
        /// <param name="imgInfoEx"></param>
        /// <returns></returns>
        private bool ImageContains(ImageInfoEx imgInfoEx)
        {
            if (IsNullImageGallery()||imgInfoEx==null)
            {
                return false;
            }
            foreach (var grps in ImageGallery)
            {
                foreach (var img in grps.Values)
                {
                    // Besides Equals, an item with the same FullName and the same LastWriteTime
                    // counts as present. A file at the same path with a newer write time does not.
                    if (img.Equals(imgInfoEx) || img.LastWriteTime == imgInfoEx.LastWriteTime && img.FullName == imgInfoEx.FullName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 根据文件路径返回影像类型数据对象
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        private ImageInfoEx GetImageInfo(string fullName)
        {
            // Returns the first item whose FullName equals the given string exactly, searching the
            // groups in their current order. It returns null when there is no gallery or no match.
            if (IsNullImageGallery())
            {
                return null;
            }
            foreach (var grps in ImageGallery)
            {
                ImageInfoEx imgInfoEx = grps.GetImageInfo(fullName);
                if (imgInfoEx != null)
                {
                    return imgInfoEx;
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// 监听指定目录
        /// </summary>
        private void ListenImagesDirectory()
        {
            try
            {
                if (_fileWatcher != null)
                {
                    // Setting Path throws for a folder that is not valid; the catch then leaves
                    // the watcher off.
                    _fileWatcher.Path = ImageDirectory;
                }
                if (!_fileWatcher.EnableRaisingEvents)
                {
                    _fileWatcher.EnableRaisingEvents = true;
                }
            }
            catch
            {

            }
        }
        #endregion

        #region  事件


        private void UserControl_Initialized(object sender, EventArgs e)
        {
            // InitField runs before the descriptor subscriptions, so the watcher and the loader
            // exist before any directory change handler can run. Dispose removes these
            // subscriptions.
            InitField();
            //property change
            DependencyPropertyDescriptor.FromProperty(ImageDirectoryProperty, typeof(ImageStore)).AddValueChanged(this, ImagesDirectoryPropertyChanged);
            DependencyPropertyDescriptor.FromProperty(DirectorySearchOptionProperty, typeof(ImageStore)).AddValueChanged(this, DirectorySearchOptionPropertyChanged);
            DependencyPropertyDescriptor.FromProperty(ImageTypeFilterProperty, typeof(ImageStore)).AddValueChanged(this, ImageTypeFilterPropertyChanged);

        }

        /// <summary>
        /// Only the first Loaded subscribes to Closed.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once; the flag subscribes to the window's Closed only on
            // the first.
            if (!_isOnces)
            {
                Window.GetWindow(this).Closed += Window_Closed;
                _isOnces = true;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Runs once the window has closed, so a cancelled close leaves the control working.
            Dispose();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The element's Tag carries the bound image. The item is added, and SelectionChanged
            // reports it as the one added item.
            var img = (ImageInfo)(sender as FrameworkElement).Tag;
            _imagesSelected.Add(img);
            if (SelectionChanged != null)
            {
                SelectionChanged(this, new SelectionChangedEventArgs(Selector.SelectionChangedEvent, new ImageInfo[0], new ImageInfo[] { img }));
            }

        }
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // The item is removed, and SelectionChanged reports it as the one removed item.
            var img = (ImageInfo)(sender as FrameworkElement).Tag;
            _imagesSelected.Remove(img);
            if (SelectionChanged != null)
            {
                SelectionChanged(this, new SelectionChangedEventArgs(Selector.SelectionChangedEvent, new ImageInfo[] { img }, new ImageInfo[0]));
            }

        }

        /// <summary>
        /// Opens a modal viewer over every image of the clicked image's day, starting at its index
        /// within that group.
        /// </summary>
        private void ItemPreview_Click(object sender, RoutedEventArgs e)
        {
            var img = (ImageInfo)(sender as FrameworkElement).Tag;
            DateTime groupTime = img.LastWriteTime.Date;
            var group = ImageGallery.FirstOrDefault(c => c.GroupName == groupTime);
            if (group != null)
            {
                new ImageViewWindow()
                {
                    ImagesSource = group.Values.OfType<ImageInfo>().ToList(),
                    ViewerIndex = group.Values.IndexOf((ImageInfoEx)img),
                    DeleteVisibility = System.Windows.Visibility.Hidden,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                }.ShowDialog();
            }

        }
        #endregion

        /// <summary>
        /// Reset runs first, so the old selection, the watcher and the cache folder are cleared
        /// even when the new path does not exist. In that case ImageGallery stays null and nothing
        /// is watched.
        /// </summary>
        private void ImagesDirectoryPropertyChanged(object sender, EventArgs e)
        {
            Reset();
            if (!Directory.Exists(ImageDirectory))
            {
                return;
            }
            var fullPath = Path.GetFullPath(ImageDirectory);
            // The thumbnail cache folder is chosen whatever CacheEnable holds. CacheEnable only
            // decides whether whole galleries are kept in _cacheDictionary.
            CreateThumbnailCacheDirectory(fullPath);
            if (CacheEnable)
            {
                string cachedKey = string.Empty;
                // Keys are compared by full path, so "Pics" set while the working folder is
                // C:\Data matches a key stored as C:\Data\Pics.
                foreach (var item in _cacheDictionary.Keys)
                {
                    if (Path.GetFullPath(item) == fullPath)
                    {
                        cachedKey = item;
                        break;
                    }
                }
                if (string.IsNullOrWhiteSpace(cachedKey))
                {
                    ImageGallery = new ObservableCollection<DateGroupImageInfo>();
                    LoadImageDirectory();
                    // The gallery is kept even when loading stopped partway through an error.
                    _cacheDictionary.Add(ImageDirectory, ImageGallery);
                }
                else
                {
                    // The kept collection object itself is shown again. Files changed while
                    // another folder was watched show up only after a ReLoader call.
                    ImageGallery =  _cacheDictionary[cachedKey];
                }

            }
            else
            {
                ImageGallery = new ObservableCollection<DateGroupImageInfo>();
                 LoadImageDirectory();
            }
            // Watching starts only after the gallery is filled, because Reset turned the watcher's
            // events off.
            ListenImagesDirectory();

        }

        private void DirectorySearchOptionPropertyChanged(object sender, EventArgs e)
        {
            // Only the watcher is updated. The gallery shown is not reloaded, so the option
            // applies to folders loaded later.
            _fileWatcher.IncludeSubdirectories = DirectorySearchOption == SearchOption.AllDirectories;
        }

        private void ImageTypeFilterPropertyChanged(object sender, EventArgs e)
        {
            // An empty filter or "*.*" falls back to ImageInfo.ImageExtension. Example: "*.jpg|
            // *.PNG" gives [".jpg", ".png"]. The images already shown are not filtered again.
            var filter = ImageTypeFilter.Trim();
            if (string.IsNullOrWhiteSpace(filter) || filter == "*.*")
            {
                _extensionFilter = ImageInfo.ImageExtension;

            }
            else
            {
                _extensionFilter = ImageTypeFilter.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(c => c.Trim().TrimStart('*').ToLower()).ToArray();
            }

        }


        /// <summary>
        ///异步加载缩略图片函数
        /// </summary>
        /// <param name="imgInfo"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private BitmapSource DefaultLoadingMethod(ImageInfo imgInfo, Size size)
        {
            // Returns null for a file that is gone and for an item that is not ImageInfoEx.
            if (!File.Exists(imgInfo.FullName))
            {
                return null;
            }
            var imgInfoEx = imgInfo as ImageInfoEx;
            if (imgInfoEx == null)
            {
                return null;
            }
            // With ReLoadThumbnail set, the cache lookup is skipped and a new thumbnail is made.
            string thumbnailPath = (imgInfoEx.ReLoadThumbnail) ? string.Empty : GetThumbnailCachePath(imgInfo.FullName);
            if (string.IsNullOrWhiteSpace(thumbnailPath))
            {
                BitmapSource thumbnail = ImageHelper.GetThumbnail(imgInfo.FullName, size);
                FileInfo fi = new FileInfo(imgInfo.FullName);
                // With no cache folder (the folder's id could not be read) nothing is saved, since
                // a bare file name would land in the working folder.
                if (!string.IsNullOrEmpty(_cacheDirPath))
                {
                    // The thumbnail is saved under the source's file name, and FileInfo is passed
                    // along with it.
                    ImageHelper.Save(Path.Combine(_cacheDirPath, fi.Name), fi, thumbnail, ImageFormat.Jpeg);
                }
                return thumbnail;
            }
            return ImageHelper.LoadImage(thumbnailPath, false);
        }

        /// <summary>
        /// The old and new extensions decide the action. Both matching renames the item in place,
        /// in the same day group. Only the old one matching removes it, only the new one adds it,
        /// and neither does nothing. The gallery is bound to the UI, so the change is made on the
        /// Dispatcher.
        /// </summary>
        private void fileWatcher_Renamed(object sender, RenamedEventArgs e)
        {

            bool b_fullName = ExistExtension(Path.GetExtension(e.Name));
            bool b_oldName = ExistExtension(Path.GetExtension(e.OldName));

            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (b_fullName && b_oldName)
                {
                    var imgInfo = GetImageInfo(e.OldFullPath);
                    if (imgInfo != null)
                    {
                        imgInfo.SetFullName(e.FullPath);
                    }

                }
                else if (!b_fullName && b_oldName)
                {
                    var imgInfo = GetImageInfo(e.OldFullPath);
                    if (imgInfo != null)
                    {
                        RemoveImage(imgInfo);
                    }
                }
                else if (b_fullName && !b_oldName)
                {
                    AddImage(new ImageInfoEx(e.FullPath));
                }

            }));

        }

        /// <summary>
        /// Clearing ImageDirectory runs ImagesDirectoryPropertyChanged, whose Reset stops the
        /// watcher and clears the selection. The empty path does not exist, so ImageGallery stays
        /// null before the host is told.
        /// </summary>
        private void fileWatcher_Error(object sender, ErrorEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ImageDirectory = "";
                if (ImageDirectoryErrored != null)
                {
                    ImageDirectoryErrored(this, e);
                }
            }));
        }

        private void fileWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            // The extension is checked on the watcher's thread, and the removal is done on the UI
            // thread.
            if (!ExistExtension(Path.GetExtension(e.Name)))
            {
                return;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var imgInfo = GetImageInfo(e.FullPath);
                if (imgInfo != null)
                {
                    RemoveImage(imgInfo);
                }
            }));
        }

        private async void fileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (!ExistExtension(Path.GetExtension(e.Name)))
            {
                return;
            }

            // A single save can raise several Changed events. Only the first one for a file in any
            // one-second window is handled, and Created also sets this time, so Changed events that
            // follow a new file inside that second are dropped too.
            DateTime lastTime;
            if (lastFileNameChangedTime.TryGetValue(e.FullPath, out lastTime) && DateTime.Now - lastTime <= TimeSpan.FromSeconds(1))
            {
                return;
            }
            // The time is stamped when the event is handled, then the pause is awaited, so the
            // watcher's callback thread is not held and its buffer does not overflow. Example:
            // handled at 0.0 s; a Changed at 1.0 s gives 1.0 s ≤ 1 s and is dropped.
            lastFileNameChangedTime[e.FullPath] = DateTime.Now;
            await Task.Delay(300);

            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Only a file already in the gallery is marked for a new thumbnail. A Changed
                // event for an unknown path does nothing.
                var imgInfo = GetImageInfo(e.FullPath);
                if (imgInfo != null)
                {
                    ReLoadImage(imgInfo);
                }
            }));
        }

        private async void fileWatcher_Created(object sender, FileSystemEventArgs e)
        {
            // Awaited, not slept, so the watcher's callback thread is not held. The time is also
            // stamped before the pause, so the new file's Changed events during it are dropped.
            lastFileNameChangedTime[e.FullPath] = DateTime.Now;
            await Task.Delay(300);
            if (!ExistExtension(Path.GetExtension(e.Name)))
            {
                return;
            }
            // The time is stamped again after the pause, so the one-second window starts when the
            // add is queued. Example: created at 0.0 s and stamped at 0.3 s, a Changed at 1.2 s
            // (0.9 s later) is dropped, while one at 1.4 s is handled.
            lastFileNameChangedTime[e.FullPath] = DateTime.Now;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // AddImage skips the file if it is already present, for example after a ReLoader
                // call added it.
                AddImage(new ImageInfoEx(e.FullPath));
            }));
        }

        /// <summary>
        /// 影像类
        /// </summary>
        internal class ImageInfoEx : ImageInfo
        {
            private bool _isSelected;//影像被选择

            /// <summary>
            /// The image is built from the path, and its data, such as LastWriteTime, comes from
            /// ImageInfo.
            /// </summary>
            public ImageInfoEx(string path)
                : base(path)
            {

            }

            /// <summary>
            /// A public member that forwards to base.SetFullName; fileWatcher_Renamed calls it to
            /// move an item to its new path.
            /// </summary>
            public new void SetFullName(string path)
            {
                base.SetFullName(path);
            }

            public bool IsSelected
            {
                get { return _isSelected; }
                // Bound to each item's check box, whose Checked and Unchecked handlers keep
                // ImagesSelected in step.
                set { UpdateProperty(ref _isSelected, value, "IsSelected"); }
            }
        }

        /// <summary>
        /// 按日期组织ImageInfoEx的影像分组显示类
        /// </summary>
        internal class DateGroupImageInfo
        {
            /// <summary>
            /// GroupName holds the day the group stands for. The array is copied into a new
            /// collection, so later changes to it do not touch the array.
            /// </summary>
            public DateGroupImageInfo(DateTime groupName, ImageInfoEx[] values)
            {
                GroupName = groupName;
                Values = new ObservableCollection<ImageInfoEx>(values);
            }

            public ImageInfoEx GetImageInfo(string fullName)
            {
                // Paths are compared as exact strings, and the first match is returned, or null.
                return Values.FirstOrDefault(imgInfoEx => imgInfoEx.FullName == fullName);
            }

            public DateTime GroupName { get; set; }
            public ObservableCollection<ImageInfoEx> Values { get; set; }
        }
    }
}
