/*
 * Splits a message collection into fixed-size pages and exposes one page at a time for binding.
 * Assigning ItemsSource, either directly or through the dependency property callback, runs
 * GeneratePages, which rebuilds Pages and PageCount and resets the view to page 1. The click
 * handlers then move CurrentPage and CurrentPageNumber through Pages, and both properties raise
 * PropertyChanged so bound views update. Pages are rebuilt only when ItemsSource is assigned, not
 * when ItemsPerPage changes.
 */
using IPhoneRecovery.Models.Messages;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IPhoneRecovery.MessagesModule.MessagesList
{
    /// <summary>
    /// Interaction logic for MessagesDataPager.xaml
    /// </summary>
    public partial class MessagesDataPager : UserControl,
        System.ComponentModel.INotifyPropertyChanged
    {
        #region Private Fields

        /// <summary>
        /// Kept equal to Pages.Count by GeneratePages; the Previous, Next and Last handlers index
        /// Pages through it.
        /// </summary>
        private int PageCount = 0;

        private int _CurrentPageNumber;

        /// <summary>
        /// Stays null until a non-null source has been assigned; every handler checks for null
        /// before indexing.
        /// </summary>
        private ObservableCollection<ObservableCollection<Message>> Pages;

        /// <summary>
        /// Holds the source that the ItemsSource getter returns, separate from the value stored in
        /// the dependency property.
        /// </summary>
        private ObservableCollection<Message> _ItemsSource;

        private ObservableCollection<Message> _CurrentPage;

        #endregion Private Fields

        #region Constructor

        public MessagesDataPager()
        {
            this.InitializeComponent();
            // If no source has been assigned by this point, nothing is built and Pages stays null.
            GeneratePages();
        }

        #endregion Constructor

        #region Private Methods

        /// <summary>
        /// A null source leaves all state untouched; an empty one resets to no pages, a null
        /// CurrentPage and page number 0.
        /// </summary>
        private void GeneratePages()
        {
            if (ItemsSource != null)
            {
                if (ItemsSource.Count == 0)
                {
                    this.PageCount = 0;
                    this.CurrentPage = null;
                    this.CurrentPageNumber = 0;
                    this.Pages = new ObservableCollection<ObservableCollection<Message>>();
                    return;
                }

                // For example, 23 messages at 10 per page give a PageCount of ceil(2.3) = 3.
                this.PageCount = (int)Math.Ceiling(((double)ItemsSource.Count) / ((double)this.ItemsPerPage));
                this.Pages = new ObservableCollection<ObservableCollection<Message>>();
                for (int i = 0; i < this.PageCount; i++)
                {
                    var page = new ObservableCollection<Message>();

                    for (int p = 0; p < this.ItemsPerPage; p++)
                    {
                        // Stops filling the last, partial page; with 23 items, page index 2
                        // receives items 20 to 22 and breaks at index 23.
                        if (i * this.ItemsPerPage + p > ItemsSource.Count - 1)
                            break;

                        page.Add(ItemsSource[i * this.ItemsPerPage + p]);
                    }

                    this.Pages.Add(page);
                }
                // The page is set before its number, so a listener on CurrentPage still sees the
                // previous number when it is notified.
                this.CurrentPage = this.Pages[0];
                this.CurrentPageNumber = 1;

            }
        }

        #endregion Private Methods

        #region Dependency Propreties

        public int ControlsWidth
        {
            get { return (int)GetValue(ControlsWidthValProperty); }
            set { SetValue(ControlsWidthValProperty, value); }
        }
        public static readonly DependencyProperty ControlsWidthValProperty =
            DependencyProperty.Register("ControlsWidth", typeof(int), typeof(MessagesDataPager),
            new PropertyMetadata(20));

        public int ControlsFontSize
        {
            get { return (int)GetValue(ControlsFontSizeValProperty); }
            set { SetValue(ControlsFontSizeValProperty, value); }
        }
        public static readonly DependencyProperty ControlsFontSizeValProperty =
            DependencyProperty.Register("ControlsFontSize", typeof(int), typeof(MessagesDataPager),
            new PropertyMetadata(20));

        /// <summary>
        /// A plain property with change notification rather than a dependency property; it raises
        /// PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public ObservableCollection<Message> CurrentPage
        {
            get { return this._CurrentPage; }
            set
            {
                this._CurrentPage = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("CurrentPage"));
            }
        }

        public static readonly DependencyProperty ItemsSourceProperty =
                     DependencyProperty.Register("ItemsSource", typeof(ObservableCollection<Message>),
                     typeof(MessagesDataPager), new UIPropertyMetadata(new ObservableCollection<Message>(), new PropertyChangedCallback(ItemsSourceChangedCallback)));

        /// <summary>
        /// A null new value is ignored, so the pages built from the previous source stay in place.
        /// </summary>
        private static void ItemsSourceChangedCallback(DependencyObject d,
                                   DependencyPropertyChangedEventArgs e)
        {
            var myControl = d as MessagesDataPager;

            var newValue = e.NewValue as ObservableCollection<Message>;

            if (myControl != null && newValue != null)
            { myControl.ItemsSource = e.NewValue as ObservableCollection<Message>; }
        }

        /// <summary>
        /// The setter does not call SetValue, so assigning it in code rebuilds the pages but leaves
        /// the dependency property's stored value unchanged.
        /// </summary>
        public ObservableCollection<Message> ItemsSource
        {
            get { return this._ItemsSource; }
            set
            {
                this._ItemsSource = value;
                GeneratePages();
            }
        }
        /// <summary>
        /// Numbers are 1-based; 0 means there are no pages.
        /// </summary>
        public int CurrentPageNumber
        {
            get { return this._CurrentPageNumber; }
            set
            {
                this._CurrentPageNumber = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("CurrentPageNumber"));
            }
        }
        public int ItemsPerPage
        {
            get { return (int)GetValue(ItemsPerPageProperty); }
            set { SetValue(ItemsPerPageProperty, value); }
        }
        public static readonly DependencyProperty ItemsPerPageProperty =
             DependencyProperty.Register("ItemsPerPage", typeof(int), typeof(MessagesDataPager),
             new UIPropertyMetadata(10));

        #endregion Dependency Propreties

        #region Event Handlers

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
                // The number is clamped to 1..PageCount first and then used as the index, so this order must
                // stay.
                this.CurrentPageNumber = this.CurrentPageNumber - 1 < 1 ? 1 : Math.Min(this.CurrentPageNumber - 1, this.PageCount);
                // For example, moving back from page 3 shows Pages[1], while moving back from page
                // 1 stays on page 1.
                this.CurrentPage = Pages[this.CurrentPageNumber - 1];
            }
        }
        private void NextPage_Click(object sender, RoutedEventArgs e)
        {
            if (Pages != null && Pages.Count > 0)
            {
                // Going forward from the last page stays on it; with 3 pages, page 3 moves to 3
                // and page 2 moves to 3.
                this.CurrentPageNumber = this.CurrentPageNumber + 1 > this.PageCount ? this.PageCount : Math.Max(this.CurrentPageNumber + 1, 1);
                this.CurrentPage = Pages[this.CurrentPageNumber - 1];
            }
        }
        private void LastPage_Click(object sender, RoutedEventArgs e)
        {
            if (Pages != null && Pages.Count > 0)
            {
                // PageCount equals Pages.Count here, so PageCount - 1 is the last valid index.
                this.CurrentPage = Pages[this.PageCount - 1];
                this.CurrentPageNumber = this.PageCount;
            }
        }
        private void GoPage_Click(object sender, RoutedEventArgs e)
        {
            // Shows whatever number is already in CurrentPageNumber; an out-of-range number leaves
            // the page unchanged.
            if (Pages != null && this.CurrentPageNumber >= 1 && this.CurrentPageNumber <= Pages.Count)
            {
                this.CurrentPage = Pages[this.CurrentPageNumber - 1];
            }
        }

        #endregion Event Handlers

        #region INotifyPropertyChanged Interface Implementation

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion INotifyPropertyChanged Interface Implementation
    }
}
