/*
 * Splits a collection of contacts into pages of a fixed size and exposes the page being shown,
 * with first, previous, next, last and go-to navigation. Setting the ItemsSource dependency
 * property reaches the ItemsSource CLR setter through the change callback. That setter stores the
 * collection and rebuilds every page in GeneratePages. A rebuild resets the view to page one and
 * raises PropertyChanged for CurrentPage and CurrentPageNumber, so bound elements refresh. The
 * click handlers only move between pages already built, keeping CurrentPageNumber one-based and
 * CurrentPage equal to Pages[CurrentPageNumber - 1].
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using IPhoneRecovery.Models.Contacts;
using System.Collections.ObjectModel;

namespace IPhoneRecovery.Infrastructure.Controls
{
    /// <summary>
    /// ContactsDataPager.xaml 的交互逻辑
    /// </summary>
    public partial class ContactsDataPager : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Number of pages from the last rebuild, used by the handlers as the upper bound for
        /// CurrentPageNumber.
        /// </summary>
        int PageCount;
        int _CurrentPageNumber;
        /// <summary>
        /// Pages[i] holds page number i + 1. It stays null until a non-empty source has been paged,
        /// which is what every click handler checks before navigating.
        /// </summary>
        ObservableCollection<ObservableCollection<Contact>> Pages;
        ObservableCollection<Contact> _ItemsSource;
        ObservableCollection<Contact> _CurrentPage;

        public ContactsDataPager()
        {
            InitializeComponent();
            // At construction _ItemsSource is still null, so this call builds nothing; pages first
            // appear once a non-empty source is assigned.
            GeneratePages();
        }

        /// <summary>
        /// 生成分页数据
        /// </summary>
        private void GeneratePages()
        {
            // A null or empty source leaves Pages, PageCount and the current page as they were
            // after any earlier build.
            if (ItemsSource != null && ItemsSource.Count > 0)
            {
                //计算页数
                PageCount = (int)Math.Ceiling((double)ItemsSource.Count / (double)ItemsPerPage);
                //初始化分页数据集
                Pages = new ObservableCollection<ObservableCollection<Contact>>();
                // With 23 contacts and 10 per page, PageCount is the ceiling of 2.3, so 3. Pages 1
                // and 2 take indices 0-9 and 10-19, and page 3 takes 20-22. The inner loop breaks
                // when it reaches index 23.
                for (int i = 0; i < PageCount; i++)
                {
                    var SingleObservableCollection = new ObservableCollection<Contact>();
                    //生成每页的数据
                    for (int j = 0; j < ItemsPerPage; j++)
                    {
                        if (i * ItemsPerPage + j > ItemsSource.Count - 1)
                        {
                            break;
                        }
                        SingleObservableCollection.Add(ItemsSource[i * ItemsPerPage + j]);
                    }
                    Pages.Add(SingleObservableCollection);
                }
                //给当前页绑定数据
                CurrentPage = Pages[0];
                //初始化第几页为1
                CurrentPageNumber = 1;
            }
        }

        #region DependencyProperty
        public static readonly DependencyProperty ControlsWidthValProperty =
            DependencyProperty.Register("ControlsWidth", typeof(int),
            typeof(ContactsDataPager), new PropertyMetadata(20));

        public int ControlsWidth
        {
            get
            {
                return (int)GetValue(ControlsWidthValProperty);
            }
            set
            {
                SetValue(ControlsWidthValProperty, value);
            }
        }

        public static readonly DependencyProperty ControlsFontSizeValProperty =
            DependencyProperty.Register("ControlsFontSize", typeof(int),
            typeof(ContactsDataPager), new PropertyMetadata(20));

        /// <summary>
        /// 控件字体大小
        /// </summary>
        public int ControlsFontSize
        {
            get
            {
                return (int)GetValue(ControlsFontSizeValProperty);
            }
            set
            {
                SetValue(ControlsFontSizeValProperty, value);
            }
        }

        /// <summary>
        /// 当前页的数据源
        /// </summary>
        public ObservableCollection<Contact> CurrentPage
        {
            get { return _CurrentPage; }
            set
            {
                _CurrentPage = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("CurrentPage"));
                }
            }
        }

        /// <summary>
        /// The default is an empty collection, so no pages are built until a collection with items
        /// is set.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(ObservableCollection<Contact>),
            typeof(ContactsDataPager), new UIPropertyMetadata(new ObservableCollection<Contact>(), ItemsSourceChangedCallback));

        static void ItemsSourceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var parent = (ContactsDataPager)d;
            var newValue = e.NewValue as ObservableCollection<Contact>;
            // Only a non-null, non-empty collection is passed on, so setting null or an empty
            // collection leaves the earlier contacts and pages showing.
            if (parent != null && newValue != null && newValue.Count > 0)
            {
                parent.ItemsSource = e.NewValue as ObservableCollection<Contact>;
            }
        }

        /// <summary>
        /// 数据源
        /// </summary>
        public ObservableCollection<Contact> ItemsSource
        {
            // Returns the backing field, not the dependency property value, so it reflects only
            // collections accepted by the callback or assigned here directly.
            get { return _ItemsSource; }
            set
            {
                _ItemsSource = value;
                GeneratePages();
            }
        }


        /// <summary>
        /// 当前是第几页
        /// </summary>
        public int CurrentPageNumber
        {
            get { return _CurrentPageNumber; }
            set
            {
                _CurrentPageNumber = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("CurrentPageNumber"));
                }
            }
        }

        /// <summary>
        /// Read only during a rebuild, so a later change affects paging only at the next
        /// ItemsSource assignment.
        /// </summary>
        public static readonly DependencyProperty ItemsPerPageProperty =
            DependencyProperty.Register("ItemsPerPage", typeof(int),
            typeof(ContactsDataPager), new UIPropertyMetadata(10));

        /// <summary>
        /// 每页显示多少条数据
        /// </summary>
        public int ItemsPerPage
        {
            get { return (int)GetValue(ItemsPerPageProperty); }
            set
            {
                SetValue(ItemsPerPageProperty, value);
            }
        }
        #endregion

        #region PropertyChanged事件
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region 点击按钮事件处理代码

        /// <summary>
        /// Sets the page before the number, and each raises its own PropertyChanged.
        /// </summary>
        private void FirstPage_Click(object sender, RoutedEventArgs e)
        {
            if (Pages != null)
            {
                CurrentPage = Pages[0];
                CurrentPageNumber = 1;
            }
        }

        private void PreviousPage_Click(object sender, RoutedEventArgs e)
        {
            if (Pages != null)
            {
                // Steps back one page but never below 1. On page 3 it gives 2, and on page 1 it
                // stays 1. Math.Min also brings a typed value above the range down, so 9 with 3
                // pages becomes 3.
                CurrentPageNumber = CurrentPageNumber - 1 < 1 ? 1 : Math.Min(CurrentPageNumber - 1, PageCount);
                // The number is set first because the page index is taken from it.
                CurrentPage = Pages[CurrentPageNumber - 1];
            }
        }

        private void NextPage_Click(object sender, RoutedEventArgs e)
        {
            if (Pages != null)
            {
                // Steps forward but never past PageCount. Math.Max lifts a typed value of zero or
                // below to 1, so -4 gives -3 and then 1.
                CurrentPageNumber = CurrentPageNumber + 1 > PageCount ? PageCount : Math.Max(CurrentPageNumber + 1, 1);
                CurrentPage = Pages[CurrentPageNumber - 1];
            }
        }

        private void LastPage_Click(object sender, RoutedEventArgs e)
        {
            if (Pages != null)
            {
                // PageCount - 1 is the last index, since PageCount equals Pages.Count after a
                // build.
                CurrentPage = Pages[PageCount - 1];
                CurrentPageNumber = PageCount;
            }
        }

        private void GoPage_Click(object sender, RoutedEventArgs e)
        {
            if (Pages != null)
            {
                // The text box binding already sets CurrentPageNumber on each keystroke. Go keeps
                // the number within 1 to PageCount and swaps in the matching page.
                CurrentPageNumber = CurrentPageNumber < 1 ? 1 : (CurrentPageNumber > PageCount ? PageCount : CurrentPageNumber);
                // With 3 pages, a typed 7 becomes 3 and shows Pages[2], and a typed 0 becomes 1
                // and shows Pages[0].
                CurrentPage = Pages[CurrentPageNumber - 1];
            }
        }
        #endregion
    }
}
