using ZalroLor.BaseType;
using ZalroLor.Methods;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace ZalroLor.Controls
{
    /// <summary>
    /// 自定义图片浏览器
    /// </summary>
    public partial class ImageViewer : UserControl
    {
        #region 属性
        //绑定图
        public static readonly DependencyProperty ImagesSourceProperty =
            DependencyProperty.RegisterAttached
            ("ImagesSource",
              typeof(IList<ImageInfo>),
              typeof(ImageViewer),
              new PropertyMetadata(null)
              );    
        //可视化当前索引
        public static readonly DependencyProperty ViewerIndexProperty =
             DependencyProperty.RegisterAttached
             (
               "ViewerIndex",
               typeof(int),
               typeof(ImageViewer),
               new PropertyMetadata(0, null, new CoerceValueCallback(ViewerIndexCoerceValueCallback))
             );
        //可视化当前索引
        private static object ViewerIndexCoerceValueCallback(DependencyObject d, object baseValue)
        {
            ImageViewer image = d as ImageViewer;
            int newvalue = (int)baseValue;
            // int.MaxValue is the marker used for that forced change, and it passes uncoerced.
            if (newvalue == int.MaxValue)
            {
                return newvalue;
            }
            // Clamps to the list. With 3 images, 5 becomes 2 and -1 becomes 0, and an empty or
            // null list gives -1.
            int result = newvalue;
            if (image.ImagesSource != null && image.ImagesSource.Count > 0)
            {
                if (result >= image.ImagesSource.Count)
                {
                    result = image.ImagesSource.Count - 1;
                }
                else if (result < 0)
                {
                    result = 0;
                }
            }
            else
            {
                result = -1;
            }
            // Setting the same value raises no change, so the value goes through int.MaxValue and
            // back to force the ViewerIndex handler to refresh the image and buttons. This is what
            // makes ViewerIndex = ViewerIndex after a delete take effect.
            if ((newvalue != int.MaxValue) && (newvalue == image.ViewerIndex))
            {
                d.SetCurrentValue(ViewerIndexProperty, int.MaxValue);
                d.SetCurrentValue(ViewerIndexProperty, result);
            }
            return result;
        }
        public static readonly DependencyProperty DeleteVisibilityProperty =
             DependencyProperty.RegisterAttached
             (
               "DeleteVisibility",
               typeof(Visibility),
               typeof(ImageViewer),
               new PropertyMetadata(Visibility.Visible)
             );
        internal static readonly DependencyProperty XamlValuesProperty =
                DependencyProperty.RegisterAttached
                (
                  "XamlValues",
                  typeof(_XamlValues),
                  typeof(ImageViewer),
                  new PropertyMetadata(new _XamlValues())
                );
        /// <summary>
        /// 可视化当前索引
        /// </summary>
        public int ViewerIndex
        {
            get
            {
                return (int)GetValue(ViewerIndexProperty);
            }
            set
            {
                SetValue(ViewerIndexProperty, value);
            }
        }

        /// <summary>
        /// 可否删除
        /// </summary>
        public Visibility DeleteVisibility
        {
            get
            {
                return (Visibility)GetValue(DeleteVisibilityProperty);
            }
            set
            {
                SetValue(DeleteVisibilityProperty, value);
            }
        }

        /// <summary>
        /// 绑定图
        /// </summary>
        public IList<ImageInfo> ImagesSource
        {
            get
            {
                return (IList<ImageInfo>)GetValue(ImagesSourceProperty);
            }
            set
            {
                SetValue(ImagesSourceProperty, value);
            }
        }
        internal _XamlValues XamlValues
        {
            get
            {
                return (_XamlValues)GetValue(XamlValuesProperty);
            }
            set
            {
                SetValue(XamlValuesProperty, value);
            }
        }
        #endregion
        #region 构造
        /// <summary>
        /// 构造
        /// </summary>
        public ImageViewer()
        {
            // Gives each viewer its own state object. The metadata default is one instance shared
            // by every viewer.
            XamlValues = new _XamlValues();
            InitializeComponent();
        }
        #endregion

        #region 事件机制
        public event NotifyCollectionChangedEventHandler DeleteCollectionChanged;
        #endregion
        /// <summary>
        /// 预加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            // One loader per control, made again if its loop has stopped, as after the window
            // closes. Up to five images load at once.
            if (imageLoader == null || imageLoader.IsStop)
            {
                imageLoader = new ImageThumbnailLoader(new Size(150,150),5);

                #region 加载图片并且调用当前 扩展类
                //加载图片 并且调用当前 扩展类
                imageLoader.DefaultLoadingMothed = (imgInfo, size) =>
                {
                    if (!File.Exists(imgInfo.FullName))
                    {
                        return null;
                    }
                    // Loads the whole image. The size argument is not used here.
                    return ImageHelper.LoadImage(imgInfo.FullName, false);
                };
                //加载完毕         
                imageLoader.DefaultLoadedMothed = (imgInfo, wholeimg) =>
                {
                    // Only ImageInfoEx items receive the image. Any other item yields false and
                    // nothing is stored.
                    ImageInfoEx imageInfoEx = imgInfo as ImageInfoEx;
                    if (imageInfoEx != null)
                    {
                        imageInfoEx.WholeImage = wholeimg;
                        return true;
                    }
                    return false;
                };
                #endregion
            }
            //图库更新
            DependencyPropertyDescriptor imageDescriptor =
                     DependencyPropertyDescriptor.FromProperty
                    (
                      ImagesSourceProperty,
                      typeof(ImageViewer)
                    );
            // Runs when a new list is assigned, and from XamlImageViewer when its length has
            // changed. The cache is rebuilt with one ImageInfoEx per source item in the same
            // order, so indexes in both lists match; a null list gives an empty cache.
            imageDescriptor.AddValueChanged
                (
                  this,
                  imagesSourceChanged = (senderr, ee) =>
                  {
                      if (cacheImages != null)
                      {
                          cacheImages = null;
                      }
                      cacheImages =
                          (ImagesSource ?? new ImageInfo[0]).Select
                          (
                            s => new ImageInfoEx(s)
                            {
                                DefaultWholeImagePredicate =
                                (imgInfoEx) =>
                                {
                                    if (!(imageLoader.Contains(imgInfoEx)))
                                    {
                                        imageLoader.Add(imgInfoEx);
                                    }
                                    // Queues the item for background loading and returns null at
                                    // once. WholeImage is set later by the loaded callback.
                                    return null;
                                }
                            }
                          ).ToList();
                      // Re-clamps the index to the new list and shows its image and buttons.
                      CoerceValue(ViewerIndexProperty);
                  }
                );
            //值更新
            DependencyPropertyDescriptor indexDescriptor =
               DependencyPropertyDescriptor.FromProperty
               (
                 ViewerIndexProperty,
                 typeof(ImageViewer)
               );
            indexDescriptor.AddValueChanged
                (
                  this,
                  viewerIndexChanged = (senderr, ee) =>
                  {
                      // Ignores the marker step, so the view refreshes only for the real index.
                      if (ViewerIndex == int.MaxValue)
                      {
                          return;
                      } 
                      XamlImageViewer();
                      XamlControlState();
                  }
                );
        }

        private bool IsOnces = false;
        /// <summary>
        /// 一次
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire each time the control re-enters the tree, so the flag keeps the
            // Closed handler from being added more than once. The control must be hosted in a
            // Window.
            if (!(IsOnces))
            {
                Window.GetWindow(this).Closed += Window_Closed;
                IsOnces = true;
            }
        }

        #region 释放
        /// <summary>
        /// 加载器
        /// </summary>
        internal ImageThumbnailLoader imageLoader;
        /// <summary>
        /// Value-changed handlers added in Initialized; the descriptors hold this control through
        /// them until they are removed.
        /// </summary>
        private EventHandler imagesSourceChanged, viewerIndexChanged;
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Runs once the window has closed, so a cancelled close leaves the loader running.
            // Stops the dispatch loop, so IsStop turns true and a later Initialized builds a new
            // loader.
            imageLoader.Dispose();
            DependencyPropertyDescriptor.FromProperty(ImagesSourceProperty, typeof(ImageViewer)).RemoveValueChanged(this, imagesSourceChanged);
            DependencyPropertyDescriptor.FromProperty(ViewerIndexProperty, typeof(ImageViewer)).RemoveValueChanged(this, viewerIndexChanged);
        } 
        #endregion

        #region 切换上下项
        /// <summary>
        /// 可以 可视化的 图像缓存
        /// </summary>
        private IList<ImageInfoEx> cacheImages;
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteItem_Click(object sender, RoutedEventArgs e)
        {
            // Capture the item before removing it, and remove at the same index from both lists to
            // keep them aligned. Then reassign the index to re-clamp and refresh. With 3 images
            // and index 2, deleting leaves 2 images at index 1.
            ImageInfo imgInfo = ImagesSource[ViewerIndex];
            ImagesSource.RemoveAt(ViewerIndex);
            cacheImages.RemoveAt(ViewerIndex);
            ViewerIndex = ViewerIndex;
            //清空处理
            if (DeleteCollectionChanged != null)
            {
                // Reports the deleted item as the old item of a Replace, with null as the new
                // item.
                DeleteCollectionChanged.Invoke
                //以前 select的项 被删除了
                (this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, null, imgInfo));
            }
        }
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ForeItem_Click(object sender, RoutedEventArgs e)
        {
            // Stepping past either end is clamped by coercion, so from index 0 the value stays at
            // 0.
            ViewerIndex = ViewerIndex - 1;
        }
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NextItem_Click(object sender, RoutedEventArgs e)
        {
            ViewerIndex = ViewerIndex + 1;
        }
        #endregion
        #region 界面UI数据
        /// <summary>
        /// 设置控件状态
        /// </summary>
        private void XamlControlState()
        {
            // Delete is enabled whenever there is an image. The step buttons follow the already
            // coerced index, so only the first and last positions disable one of them.
            XamlValues.IsCanDelete = true;
            if (ImagesSource == null || ImagesSource.Count <= 0)
            {
                XamlValues.IsCanDelete = false;
                XamlValues.IsCanFore = false;
                XamlValues.IsCanNext = false;
            }
            else if (ImagesSource.Count == 1)
            {
                XamlValues.IsCanFore = false;
                XamlValues.IsCanNext = false;
            }
            else if (ViewerIndex <= 0)
            {
                XamlValues.IsCanFore = false;
                XamlValues.IsCanNext = true;
            }
            else if (ViewerIndex == (ImagesSource.Count - 1))
            {
                XamlValues.IsCanFore = true;
                XamlValues.IsCanNext = false;
            }
            else
            {
                XamlValues.IsCanFore = true;
                XamlValues.IsCanNext = true;
            }
        }
        /// <summary>
        /// 可视化图片
        /// </summary>
        private void XamlImageViewer()
        {
            if (ImagesSource != null && ImagesSource.Count > 0)
            {
                // A list set before Initialized has no cache yet, and items added to or removed
                // from the list after it was assigned leave the cache of another length, so it is
                // built again first.
                if (this.cacheImages == null || this.cacheImages.Count != this.ImagesSource.Count)
                {
                    imagesSourceChanged(this, EventArgs.Empty);
                }
                // An index outside the list leaves the previous image shown. An empty or null list
                // clears it.
                if ((this.ViewerIndex >= 0) && (this.ViewerIndex < this.ImagesSource.Count))
                {
                    XamlValues.CurrentImage = this.cacheImages[this.ViewerIndex];
                }
            }
            else
            {
                XamlValues.CurrentImage = null;
            }
        }
        internal class _XamlValues : INotifyPropertyChanged
        {
            /// <summary>
            /// 当前图片
            /// </summary>
            private ImageInfoEx _currentImage;
            /// <summary>
            /// 当前图片
            /// </summary>
            public ImageInfoEx CurrentImage
            {
                get { return _currentImage; }
                set
                {
                    UpdateProperty(ref _currentImage, value);
                }
            }
            /// <summary>
            /// 可否往前
            /// </summary>
            private bool _isCanFore;
            /// <summary>
            /// 可否往前
            /// </summary>
            public bool IsCanFore
            {
                get { return _isCanFore; }
                set
                {
                    UpdateProperty(ref _isCanFore, value);
                }
            }
            /// <summary>
            /// 可否往后
            /// </summary>
            private bool _isCanNext;
            /// <summary>
            /// 可否 往后
            /// </summary>
            public bool IsCanNext
            {
                get { return _isCanNext; }
                set
                {
                    UpdateProperty(ref _isCanNext, value);
                }
            }
            private bool _isCanDelete;
            public bool IsCanDelete
            {
                get { return _isCanDelete; }
                set
                {
                    UpdateProperty(ref _isCanDelete, value);
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// 属性更新
            /// </summary>
            protected void UpdateProperty<T>(ref T PropertyValue, T newValue,[CallerMemberName] string PropertyName = "")
            {
                // No event is raised when the value equals the current one.
                if (Equals(PropertyValue, newValue))
                {
                    return;
                }
                PropertyValue = newValue;
                OnPropertyChanged(PropertyName);
            }
            /// <summary>
            /// 属性更新
            /// </summary>
            protected void OnPropertyChanged([CallerMemberName] string PropertyName = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs(PropertyName));
                }
            }
        }

        internal class ImageInfoEx : ImageInfo
        {
            public ImageInfoEx()
                :base()
            { 
            }

            /// <param name="imgInfo"></param>
            public ImageInfoEx(ImageInfo imgInfo) : this()
            {
                Copy(imgInfo, this);
            }
        }
        #endregion
    }
}
