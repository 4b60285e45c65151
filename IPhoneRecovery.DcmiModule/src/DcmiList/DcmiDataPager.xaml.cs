/*
 * A WPF control that splits a collection of Dcmi items into fixed-size pages and exposes the shown
 * page and its 1-based number to bindings. Setting the bound ItemsSource dependency property runs
 * its change callback, which assigns the CLR ItemsSource property; that stores the collection and
 * rebuilds Pages. Pages, PageCount and CurrentPageNumber are shared by the click handlers, which
 * move between pages and update CurrentPage and CurrentPageNumber, each raising PropertyChanged.
 */
using IPhoneRecovery.DcmiModule.Models;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace IPhoneRecovery.DcmiModule.DcmiList
{
    public partial class DcmiDataPager : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Nothing in this code reads ControlsWidth or ControlsFontSize; both default to 20.
        /// </summary>
        public static readonly DependencyProperty ControlsWidthValProperty = DependencyProperty.Register("ControlsWidth", typeof(int), typeof(DcmiDataPager), new PropertyMetadata(20));
        public static readonly DependencyProperty ControlsFontSizeValProperty = DependencyProperty.Register("ControlsFontSize", typeof(int), typeof(DcmiDataPager), new PropertyMetadata(20));
        /// <summary>
        /// The CLR ItemsSource property keeps its value in a separate field rather than in this
        /// dependency property, so the callback is the only link from a bound value to paging.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(ObservableCollection<Dcmi>), typeof(DcmiDataPager), new UIPropertyMetadata(new ObservableCollection<Dcmi>(), ItemsSourceChangedCallback));
        /// <summary>
        /// Read only while pages are built, so a new size takes effect at the next ItemsSource
        /// assignment.
        /// </summary>
        public static readonly DependencyProperty ItemsPerPageProperty = DependencyProperty.Register("ItemsPerPage", typeof(int), typeof(DcmiDataPager), new UIPropertyMetadata(10));

        /// <summary>
        /// Upper bound for the 1-based page number; equals Pages.Count after each rebuild.
        /// </summary>
        private int PageCount;

        private int _CurrentPageNumber;
        private ObservableCollection<ObservableCollection<Dcmi>> Pages;
        public DcmiDataPager()
        {
            InitializeComponent();
            // The backing field is still null here, so this leaves Pages null until a source
            // arrives, which is why every handler checks Pages first.
            GeneratePages();
        }
        void GeneratePages()
        {
            // A null source changes nothing, so the previous pages stay shown.
            if (ItemsSource != null)
            {
                // An empty source clears the pages, sets CurrentPage to null and uses 0 as the
                // page number.
                if (ItemsSource.Count == 0)
                {
                    PageCount = 0;
                    CurrentPage = null;
                    CurrentPageNumber = 0;
                    Pages = new ObservableCollection<ObservableCollection<Dcmi>>();
                    return;
                }
                // Rounds up so a partial last page counts: 23 items at 10 per page gives ceil(2.3)
                // = 3 pages.
                PageCount = (int)(Math.Ceiling((double)ItemsSource.Count / (double)ItemsPerPage));
                Pages = new ObservableCollection<ObservableCollection<Dcmi>>();
                for (int i = 0; i < PageCount; i++)
                {
                    ObservableCollection<Dcmi> page = new ObservableCollection<Dcmi>();
                    for (int j = 0; j < ItemsPerPage; j++)
                    {
                        // Ends the last page early: with 23 items, page index 2 stops after
                        // indexes 20 to 22, holding 3 items.
                        if (i * ItemsPerPage + j > ItemsSource.Count - 1)
                            break;
                        page.Add(ItemsSource[i * ItemsPerPage + j]);
                    }
                    Pages.Add(page);
                }
                // Each rebuild returns to the first page.
                CurrentPage = Pages[0];
                CurrentPageNumber = 1;
            }
        }
        public int ControlsWidth
        {
            get { return (int)GetValue(ControlsWidthValProperty); }
            set { SetValue(ControlsWidthValProperty, value); }
        }
        public int ControlsFontSize
        {
            get { return (int)GetValue(ControlsFontSizeValProperty); }
            set { SetValue(ControlsFontSizeValProperty, value); }
        }
        private ObservableCollection<Dcmi> _ItemsSource;

        ObservableCollection<Dcmi> _CurrentPage;

        public ObservableCollection<Dcmi> CurrentPage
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
        private static void ItemsSourceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Values that are null or not an ObservableCollection<Dcmi> are ignored, keeping the
            // current pages.
            DcmiDataPager grid = d as DcmiDataPager;
            ObservableCollection<Dcmi> data = e.NewValue as ObservableCollection<Dcmi>;
            if (grid != null && data != null)
            {
                grid.ItemsSource = e.NewValue as ObservableCollection<Dcmi>;
            }
        }

        public ObservableCollection<Dcmi> ItemsSource
        {
            get { return _ItemsSource; }
            set
            {
                _ItemsSource = value;
                GeneratePages();
            }
        }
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
        public int ItemsPerPage
        {
            get
            {
                return (int)GetValue(ItemsPerPageProperty);
            }
            set
            {
                SetValue(ItemsPerPageProperty, value);
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void FirstPage_Click(object sender, RoutedEventArgs e)
        {
            if (Pages != null && Pages.Count > 0)
            {
                CurrentPage = Pages[0];
                CurrentPageNumber = 1;
            }
        }

        private void PreviousPage_Click(object sender, RoutedEventArgs e)
        {
            if (Pages != null && Pages.Count > 0)
            {
                // Steps back but never below 1. An out-of-range number is also pulled into range:
                // 9 with 3 pages gives min(8, 3) = 3.
                CurrentPageNumber = CurrentPageNumber - 1 < 1 ? 1 : Math.Min(CurrentPageNumber - 1, PageCount);
                CurrentPage = Pages[CurrentPageNumber - 1];
            }
        }

        private void NextPage_Click(object sender, RoutedEventArgs e)
        {
            if (Pages != null && Pages.Count > 0)
            {
                // Steps forward but never past PageCount. A number below range is lifted: -5 gives
                // max(-4, 1) = 1.
                CurrentPageNumber = CurrentPageNumber + 1 > PageCount ? PageCount : Math.Max(CurrentPageNumber + 1, 1);
                CurrentPage = Pages[CurrentPageNumber - 1];
            }
        }

        private void LastPage_Click(object sender, RoutedEventArgs e)
        {
            if (Pages != null && Pages.Count > 0)
            {
                CurrentPage = Pages[PageCount - 1];
                CurrentPageNumber = PageCount;
            }
        }

        private void GoPage_Click(object sender, RoutedEventArgs e)
        {
            if (Pages != null && Pages.Count > 0)
            {
                // CurrentPageNumber has a public setter and may hold any int. It is clamped into
                // 1..PageCount before indexing, so 7 with 3 pages becomes 3 and 0 becomes 1.
                if (CurrentPageNumber < 1)
                    CurrentPageNumber = 1;
                else if (CurrentPageNumber > PageCount)
                    CurrentPageNumber = PageCount;
                CurrentPage = Pages[CurrentPageNumber - 1];
            }
        }
    }
}
