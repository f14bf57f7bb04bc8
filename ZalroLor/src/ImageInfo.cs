/*
 * Holds an image file's path and recorded write time, and raises PropertyChanged so bindings can
 * follow it. Thumbnail and WholeImage are filled lazily: a read calls the matching delegate, and a
 * null result leaves the field unset, so the next read calls it again. A result that arrives later
 * comes in through SetThumbnail or the WholeImage setter, and those raise the change event. Copy
 * passes the path and time from one instance to another without touching the file.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media.Imaging;

namespace ZalroLor.BaseType
{
    /// <summary>
    /// 影像文件信息
    /// </summary>
    public class ImageInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// WPF能解码的影像扩展名(小写,带点)
        /// </summary>
        public static readonly string[] ImageExtension =
        {
            ".bmp", ".dib", ".gif", ".ico", ".jpg", ".jpeg", ".jpe", ".jfif", ".png", ".tif", ".tiff", ".wdp", ".hdp", ".jxr"
        };

        /// <summary>
        /// Null until a delegate or a setter supplies a value; the getters return these fields.
        /// </summary>
        private BitmapSource _thumbnail;
        private BitmapSource _wholeImage;
        /// <summary>
        /// Makes the next Thumbnail read call the delegate even when a thumbnail is already held.
        /// </summary>
        private bool _reLoadThumbnail;

        public ImageInfo()
        {
        }

        public ImageInfo(string path)
        {
            // The parameterless constructor leaves FullName null and LastWriteTime at its default
            // until a path is set.
            SetFullName(path);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 完整路径
        /// </summary>
        public string FullName { get; private set; }

        /// <summary>
        /// 文件最后修改时间
        /// </summary>
        public DateTime LastWriteTime { get; private set; }

        /// <summary>
        /// 缩略图为空或需重载时调用,返回null表示稍后由SetThumbnail提供
        /// </summary>
        public Func<ImageInfo, BitmapSource> DefaultThumbnailPredicate { get; set; }

        /// <summary>
        /// 完整影像为空时调用,返回null表示稍后由WholeImage的设置提供
        /// </summary>
        public Func<ImageInfo, BitmapSource> DefaultWholeImagePredicate { get; set; }

        /// <summary>
        /// 缩略图
        /// </summary>
        public BitmapSource Thumbnail
        {
            get
            {
                // With no delegate set, the held thumbnail (or null) is returned and the reload
                // flag stays set.
                if ((_thumbnail == null || _reLoadThumbnail) && DefaultThumbnailPredicate != null)
                {
                    BitmapSource thumbnail = DefaultThumbnailPredicate(this);
                    // A null result keeps the old thumbnail and leaves the flag set, so the next
                    // read tries again.
                    if (thumbnail != null)
                    {
                        _thumbnail = thumbnail;
                        _reLoadThumbnail = false;
                    }
                }
                // Reads raise no PropertyChanged; only SetThumbnail and ReLoadThumbnail do.
                return _thumbnail;
            }
        }

        /// <summary>
        /// 是否需要重新加载缩略图(不使用缓存)
        /// </summary>
        public bool ReLoadThumbnail
        {
            get { return _reLoadThumbnail; }
            set
            {
                _reLoadThumbnail = value;
                // The binding reads Thumbnail again, and that read starts the reload.
                OnPropertyChanged("Thumbnail");
            }
        }

        /// <summary>
        /// 完整影像
        /// </summary>
        public BitmapSource WholeImage
        {
            get
            {
                if (_wholeImage == null && DefaultWholeImagePredicate != null)
                {
                    // A null result leaves _wholeImage null, so the delegate is called again on
                    // the next read.
                    _wholeImage = DefaultWholeImagePredicate(this);
                }
                return _wholeImage;
            }
            // Setting null clears the cache, so the next read calls the delegate again.
            set { UpdateProperty(ref _wholeImage, value, "WholeImage"); }
        }

        /// <summary>
        /// 设置缩略图
        /// </summary>
        public void SetThumbnail(BitmapSource thumbnail)
        {
            // The flag is cleared first, so a non-null value passed in here is what the next
            // Thumbnail read returns, without calling the delegate.
            _reLoadThumbnail = false;
            // An unchanged value (such as a second null) raises nothing, so a failed load is not
            // queued again at once.
            UpdateProperty(ref _thumbnail, thumbnail, "Thumbnail");
        }

        /// <summary>
        /// 设置路径,并从文件读取修改时间
        /// </summary>
        protected void SetFullName(string path)
        {
            SetFile(path, File.GetLastWriteTime(path));
        }

        /// <summary>
        /// 复制路径及修改时间
        /// </summary>
        public static void Copy(ImageInfo source, ImageInfo target)
        {
            // The target gets the time recorded in source, even if the file has changed since.
            target.SetFile(source.FullName, source.LastWriteTime);
        }

        private void SetFile(string path, DateTime lastWriteTime)
        {
            // Both values are set before either event is raised, so a handler for either one sees
            // a matching path and time.
            FullName = path;
            LastWriteTime = lastWriteTime;
            OnPropertyChanged("FullName");
            OnPropertyChanged("LastWriteTime");
        }

        #region 属性更新
        protected void UpdateProperty<T>(ref T field, T value, string propertyName)
        {
            // The static Equals also handles nulls: two nulls count as equal, so nothing is
            // raised.
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged(propertyName);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
