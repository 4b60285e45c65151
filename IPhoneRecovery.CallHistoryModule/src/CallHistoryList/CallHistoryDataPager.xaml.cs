/*
 * A WPF user control that splits a collection of call history records into fixed-size pages and
 * exposes the current page and its 1-based number for binding. Assigning ItemsSource, directly or
 * through its dependency property callback, rebuilds every page in GeneratePages and jumps back to
 * page one. The click handlers then choose a page from the prebuilt Pages list and raise
 * PropertyChanged for CurrentPage and CurrentPageNumber. ItemsPerPage is read only while pages are
 * rebuilt, so a new value takes effect the next time ItemsSource is set.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using IPhoneRecovery.Models.CallHistory;
using System.ComponentModel;

namespace IPhoneRecovery.CallHistoryModule.CallHistoryList
{
    public partial class CallHistoryDataPager : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Both sizing properties default to 20 and are reached through the CLR wrappers below,
        /// which use these fields rather than the registered names.
        /// </summary>
        public static readonly DependencyProperty ControlsWidthValProperty =
            DependencyProperty.Register("ControlsWidth", typeof(int), typeof(CallHistoryDataPager), new PropertyMetadata(20));
        public static readonly DependencyProperty ControlsFontSizeValProperty =
            DependencyProperty.Register("ControlsFontSize", typeof(int), typeof(CallHistoryDataPager), new PropertyMetadata(20));

        #region public 属性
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
        #endregion


        /// <summary>
        /// Equals Pages.Count after a rebuild; it is 0 for an empty source.
        /// </summary>
        private int PageCount;
        /// <summary>
        /// 1-based index into Pages; 0 means no page is shown.
        /// </summary>
        private int _CurrentPageNumber;
        private ObservableCollection<ObservableCollection<CallHistory>> Pages;
        private ObservableCollection<CallHistory> _ItemsSource;
        private ObservableCollection<CallHistory> _CurrentPage;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// At construction _ItemsSource is still null, because the dependency property default does
        /// not run the change callback, so this GeneratePages call builds nothing.
        /// </summary>
        public CallHistoryDataPager()
        {
            this.InitializeComponent();
            this.GeneratePages();
        }


        private void GeneratePages()
        {
            // A null source leaves the previous pages and current page in place.
            if (this.ItemsSource != null)
            {
                if (this.ItemsSource.Count == 0)
                {
                    this.PageCount = 0;
                    this.CurrentPage = null;
                    this.CurrentPageNumber = 0;
                    this.Pages = new ObservableCollection<ObservableCollection<CallHistory>>();
                }
                else
                {

                    // Example: 25 items with 10 per page gives Ceiling(2.5) = 3 pages.
                    this.PageCount = (int)Math.Ceiling((double)
                        (this.ItemsSource.Count) / 
                        (double)this.ItemsPerPage);
                    this.Pages = new ObservableCollection<ObservableCollection<CallHistory>>();
                    for (int i = 0; i < this.PageCount; i++)
                    {
                        ObservableCollection<CallHistory> page = new ObservableCollection<CallHistory>();
                        for (int j = 0; j < this.ItemsPerPage; j++)
                        {
                            // Stops the last, partial page at the end of the source; with 25
                            // items, page three holds only indexes 20 to 24.
                            if (i * this.ItemsPerPage + j > this.ItemsSource.Count - 1)
                                break;
                            page.Add(this.ItemsSource[i * this.ItemsPerPage + j]);
                        }
                        Pages.Add(page);
                    }
                    // Every rebuild resets the view to the first page.
                    this.CurrentPage = this.Pages[0];
                    this.CurrentPageNumber = 1;
                }
            }
        }
        public ObservableCollection<CallHistory> CurrentPage
        {
            get
            {
                return this._CurrentPage;
            }
            set
            {
                this._CurrentPage = value;
                // Notifies bindings on every assignment, even if the same page is assigned again.
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("CurrentPage"));
            }
        }
        public static readonly DependencyProperty ItemsSourceProperty =
                DependencyProperty.Register("ItemsSource", typeof(ObservableCollection<CallHistory>), typeof(CallHistoryDataPager), new UIPropertyMetadata(new ObservableCollection<CallHistory>(), new PropertyChangedCallback(ItemsSourceChangedCallback)));
        /// <summary>
        /// Forwards the new value to the CLR setter, which stores it in _ItemsSource and rebuilds
        /// the pages. A null value, or one that is not an ObservableCollection of CallHistory, is
        /// ignored, so the old pages stay.
        /// </summary>
        private static void ItemsSourceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CallHistoryDataPager dataPager = d as CallHistoryDataPager;
            ObservableCollection<CallHistory> items = e.NewValue as ObservableCollection<CallHistory>;

            if (dataPager != null && items != null)
                ((CallHistoryDataPager)dataPager).ItemsSource = e.NewValue as ObservableCollection<CallHistory>;
        }
        /// <summary>
        /// The getter returns the backing field, not the dependency property value.
        /// </summary>
        public ObservableCollection<CallHistory> ItemsSource
        {
            get
            {
                return this._ItemsSource;
            }
            set
            {
                this._ItemsSource = value;
                this.GeneratePages();
            }
        }
        /// <summary>
        /// The setter neither clamps the value nor changes CurrentPage, so an out-of-range number
        /// stays until GoPage_Click clamps it.
        /// </summary>
        public int CurrentPageNumber
        {

            get
            {
                return this._CurrentPageNumber;
            }
            set
            {
                this._CurrentPageNumber = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("CurrentPageNumber"));

            }
        }
        /// <summary>
        /// Defaults to 10 records per page.
        /// </summary>
        public static readonly DependencyProperty ItemsPerPageProperty = DependencyProperty.Register("ItemsPerPage", typeof(int), typeof(CallHistoryDataPager), new UIPropertyMetadata((int)10));
        public int ItemsPerPage
        {
            get
            {
                return (int)this.GetValue(ItemsPerPageProperty);
            }
            set
            {
                this.SetValue(ItemsPerPageProperty, value);
            }
        }

        private void FirstPage_Click(object sender, RoutedEventArgs e)
        {
            if (this.Pages != null && this.Pages.Count > 0)
            {
                this.CurrentPage = this.Pages[0];
                this.CurrentPageNumber = 1;
            }
        }

        private void PreviousPage_Click(object sender, RoutedEventArgs e)
        {
            if (this.Pages != null && this.Pages.Count > 0)
            {
                // Example with 3 pages: from page 3 this gives 2, and from page 1 it stays 1. Min
                // pulls a number above PageCount back into range.
                this.CurrentPageNumber = this.CurrentPageNumber - 1 < 1 ? 1 : Math.Min(this.CurrentPageNumber - 1, this.PageCount);
                this.CurrentPage = this.Pages[this.CurrentPageNumber - 1];
            }
        }

        private void NextPage_Click(object sender, RoutedEventArgs e)
        {
            if (this.Pages != null && this.Pages.Count > 0)
            {
                // Example with 3 pages: from page 3 it stays 3. Max lifts a number below 1 into
                // range, so 0 becomes 1.
                this.CurrentPageNumber = this.CurrentPageNumber + 1 > this.PageCount ? this.PageCount : Math.Max(this.CurrentPageNumber + 1, 1);
                this.CurrentPage = this.Pages[this.CurrentPageNumber - 1];
            }
        }

        private void LastPage_Click(object sender, RoutedEventArgs e)
        {
            if (this.Pages != null && this.Pages.Count > 0)
            {
                // PageCount is at least 1 here, because Pages is non-empty.
                this.CurrentPage = this.Pages[this.PageCount - 1];
                this.CurrentPageNumber = this.PageCount;
            }
        }

        private void GoPage_Click(object sender, RoutedEventArgs e)
        {
            if (this.Pages != null && this.Pages.Count > 0)
            {
                // Clamps a number that was set directly, then shows that page. With 3 pages, 7
                // becomes 3 and -2 becomes 1.
                if (this.CurrentPageNumber < 1)
                    this.CurrentPageNumber = 1;
                else if (this.CurrentPageNumber > this.PageCount)
                    this.CurrentPageNumber = this.PageCount;
                this.CurrentPage = this.Pages[this.CurrentPageNumber - 1];
            }
        }
    }
}
