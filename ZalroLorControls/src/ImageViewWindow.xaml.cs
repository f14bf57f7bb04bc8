/*
 * Hosts an image viewer in a window that is sized to 85% of the primary screen when initialized.
 * Its image list, delete-notification event, current index and delete-button visibility all pass
 * straight through to the image_viewer element, which holds the actual state.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using ZalroLor.BaseType;
using System.Windows;

namespace ZalroLor.Dialogs
{
    /// <summary>
    /// ImageViewWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ImageViewWindow : Window
    {
        public ImageViewWindow()
        {
            InitializeComponent();
        }

        private void Window_Initialized(object sender, System.EventArgs e)
        {
            // Each dimension is 85% of the primary screen, e.g. a 1920x1080 screen gives a
            // 1632x918 window.
            this.Width = SystemParameters.PrimaryScreenWidth*0.85;
            this.Height = SystemParameters.PrimaryScreenHeight*0.85;
        }

        public IList<ImageInfo> ImagesSource 
        {
            get { return image_viewer.ImagesSource; }
            set { image_viewer.ImagesSource = value; }
        }

        /// <summary>
        /// Handlers are attached to the inner viewer, so subscribing here is the same as
        /// subscribing to the viewer itself.
        /// </summary>
        public event NotifyCollectionChangedEventHandler DeleteCollectionChanged
        {
            add 
            {
                image_viewer.DeleteCollectionChanged += value; 
            }
            remove 
            {
                image_viewer.DeleteCollectionChanged -= value;
            }
        }

        public int ViewerIndex
        {
            get { return image_viewer.ViewerIndex; }
            set { image_viewer.ViewerIndex = value; }
        }

        public Visibility DeleteVisibility
        {
            get { return image_viewer.DeleteVisibility; }
            set { image_viewer.DeleteVisibility = value; }
        }
    }
}
