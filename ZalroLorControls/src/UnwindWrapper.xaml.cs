/*
 * Gives a wrapper UserControl dependency properties for orientation, local flow direction, an
 * unwind flag and a header height. It also turns the first two of these into numbers held in a
 * XamlValues object that bindings read. The base constructor hooks value-changed handlers on
 * Orientation and LocalDirection through DependencyPropertyDescriptor. Each handler writes its
 * numbers and raises PropertyChanged by name, and Loaded and Unloaded re-add and remove those
 * handlers. The derived XAML control sets its root element's DataContext to XamlValues when that
 * root loads, so elements under it bind to the numbers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace ZalroLor.Controls
{
    /// <summary>
    /// 解绕包装体
    /// </summary>
    public class UnwindWrapperBase : UserControl
    {
        #region 属性

        /// <summary>
        /// 方向
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.RegisterAttached("Orientation", typeof(Orientation), typeof(UnwindWrapperBase), new PropertyMetadata(Orientation.Horizontal));
        /// <summary>
        /// 局部方向
        /// </summary>
        public static readonly DependencyProperty LocalDirectionProperty =
            DependencyProperty.RegisterAttached("LocalDirection", typeof(FlowDirection), typeof(UnwindWrapperBase), new PropertyMetadata(FlowDirection.LeftToRight));
        /// <summary>
        /// 是否打开解绕
        /// </summary>
        public static readonly DependencyProperty IsUnWindProperty =
            DependencyProperty.RegisterAttached("IsUnWind", typeof(bool), typeof(UnwindWrapperBase), new PropertyMetadata(false));

        /// <summary>
        /// 头部高度
        /// </summary>
        public static readonly DependencyProperty HeaderHeightProperty =
            DependencyProperty.RegisterAttached(
                    "HeaderHeight",
                    typeof(int),
                    typeof(UnwindWrapperBase),
                    new PropertyMetadata(20)
                    );
        

        /// <summary>
        /// The Orientation and LocalDirection handlers tell the bindings against it when they change
        /// its values.
        /// </summary>
        internal _XamlValues XamlValues
        {
            // Set once in the constructor. It is a plain property, so bindings reach it only
            // through the DataContext set in UnwindWrapper.
            get;
            set;
        }
        /// <summary>
        /// 头部高度
        /// </summary>
        public int HeaderHeight
        {
            // Defaults to 20, and no handler in this class watches it.
            get { return (int)GetValue(HeaderHeightProperty); }
            set { SetValue(HeaderHeightProperty, value); }
        }

        /// <summary>
        /// 是否打开解绕
        /// </summary>
        public bool IsUnWind
        {
            // Defaults to false. Nothing in either class writes it.
            get { return (bool)GetValue(IsUnWindProperty); }
            set { SetValue(IsUnWindProperty, value); }
        }
        /// <summary>
        /// 布局方向
        /// </summary>
        public FlowDirection LocalDirection
        {
            get { return (FlowDirection)GetValue(LocalDirectionProperty); }
            set { SetValue(LocalDirectionProperty, value); }
        }
        /// <summary>
        /// 方向
        /// </summary>
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
        /// <summary>
        /// Sets the default style key to UnwindWrapperBase. UnwindWrapper does not override it, so
        /// it inherits this key.
        /// </summary>
        static UnwindWrapperBase()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(UnwindWrapperBase),
                                           new FrameworkPropertyMetadata(typeof(UnwindWrapperBase)));
        }
        #endregion
        public UnwindWrapperBase()
        {
            // These starting numbers match the defaults Horizontal and LeftToRight, so they are
            // right before any change event or Loaded runs.
            XamlValues = new _XamlValues()
            {
                LocalDirectionValue = 1,
                Orientation_Horizontal = 1,
                Orientation_Vertical = 0
            };
            //方向改变的时候！
            DependencyPropertyDescriptor orientationDescriptor =
               DependencyPropertyDescriptor.FromProperty(OrientationProperty, typeof(UnwindWrapperBase));
            // Kept as locals so the Loaded and Unloaded lambdas can remove and re-add these exact
            // delegates.
            EventHandler orientationChanged, localDirectionChanged;

            // Adding here makes changes count from construction onward, including values set in
            // XAML before the control loads.
            orientationDescriptor.AddValueChanged
                (this,
                orientationChanged = (sender,e) =>
                {
                    // Horizontal gives 1 and 0, Vertical gives 0 and 1, and the two values always
                    // sum to 1.
                    XamlValues.Orientation_Horizontal 
                    = (this.Orientation == Orientation.Horizontal) ? (1) : (0);
                    
                    XamlValues.Orientation_Vertical
                    = (this.Orientation == Orientation.Vertical) ? (1) : (0);
                    // The auto properties raise nothing when set, so each handler names them here.
                    // Without these calls the bindings would keep the old numbers. The strings
                    // must match the property names exactly.
                    XamlValues.OnPropertyChanged("Orientation_Horizontal");
                    XamlValues.OnPropertyChanged("Orientation_Vertical");
                }
                );
            //方向改变的时候！
            DependencyPropertyDescriptor localDirectionDescriptor =
                DependencyPropertyDescriptor.FromProperty(LocalDirectionProperty, typeof(UnwindWrapperBase));
            localDirectionDescriptor.AddValueChanged
                (this,
                localDirectionChanged = (sender, e) =>
                {
                    // LeftToRight maps to 1, and RightToLeft maps to -1.
                    XamlValues.LocalDirectionValue = (this.LocalDirection == FlowDirection.LeftToRight) ? (1) : (-1);
                    XamlValues.OnPropertyChanged("LocalDirectionValue");
                }
                );
            // The descriptors hold the wrapper through these handlers, so they are let go while it
            // is out of the tree; back in it, they are added again and run once to catch up.
            Unloaded += (sender, e) =>
            {
                orientationDescriptor.RemoveValueChanged(this, orientationChanged);
                localDirectionDescriptor.RemoveValueChanged(this, localDirectionChanged);
            };
            Loaded += (sender, e) =>
            {
                // Removing before adding keeps a single registration. On first load, the handler
                // added in the constructor is removed and added back once, instead of being added
                // twice.
                orientationDescriptor.RemoveValueChanged(this, orientationChanged);
                localDirectionDescriptor.RemoveValueChanged(this, localDirectionChanged);
                orientationDescriptor.AddValueChanged(this, orientationChanged);
                localDirectionDescriptor.AddValueChanged(this, localDirectionChanged);
                // A change made while unloaded raised no event, so both handlers run here. This
                // raises PropertyChanged even when the values have not changed.
                orientationChanged(this, EventArgs.Empty);
                localDirectionChanged(this, EventArgs.Empty);
            };
        }

        #region 自定义内容
        /// <summary>
        /// 界面UI数据
        /// </summary>
        internal class _XamlValues : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Used by the handlers above after they set the values. Without a subscriber it does
            /// nothing.
            /// </summary>
            public void OnPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            /// <summary>
            /// None of these three setters notifies; OnPropertyChanged has to follow each write.
            /// </summary>
            public double LocalDirectionValue
            {
                get;
                set;
            }
            public double Orientation_Horizontal
            {
                get;
                set;
            }
            public double Orientation_Vertical
            {
                get;
                set;
            }
        }

        #endregion
    }
    /// <summary>
    /// 解绕包装体
    /// </summary>
    public partial class UnwindWrapper : UnwindWrapperBase
    {
        /// <summary>
        /// Loads the XAML, which wires the handlers declared below.
        /// </summary>
        public UnwindWrapper()
        {
            InitializeComponent();
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// view loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
          
        }

        /// <summary>
        /// Bindings in the template that name TemplatedParent are unaffected. Other bindings under
        /// the root resolve against XamlValues.
        /// </summary>
        private void style_root_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).DataContext = XamlValues;
        }
        #region 解绕
   
        private void unwind_bt_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void unwind_bt_Unchecked(object sender, RoutedEventArgs e)
        {
        }
        #endregion
    }
}
