/*
 * Splits a list of internet history entries into fixed-size pages and shows one page at a time.
 * Assigning ItemsSource, directly or through its dependency property callback, runs GeneratePages,
 * which rebuilds the Pages list and returns to page one. The click handlers then move between
 * these prebuilt pages. They keep the 1-based CurrentPageNumber and CurrentPage in step, raising
 * PropertyChanged for each so bound views refresh. ItemsPerPage is read only while pages are
 * generated, so a new value takes effect at the next ItemsSource assignment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using IPhoneRecovery.InternetHistoryModule.Model;

namespace IPhoneRecovery.InternetHistoryModule.InternetHistoryList
{
    /// <summary>
    /// Логика взаимодействия для InternetHistoryDataPager.xaml
    /// </summary>
    public partial class InternetHistoryDataPager : UserControl, INotifyPropertyChanged
    {
        public InternetHistoryDataPager()
        {
            InitializeComponent();
            // ItemsSource is still null here, so this call builds nothing and Pages stays null;
            // the navigation handlers do nothing until a source is assigned.
            GeneratePages();
        }

        #region control bind
        /// <summary>
        /// The width and font size values exist only as dependency properties for bindings; nothing
        /// in this class reads them.
        /// </summary>
        public static readonly DependencyProperty ControlsWidthValProperty =
        DependencyProperty.Register("ControlsWidth", typeof(int), typeof(InternetHistoryDataPager),
            new PropertyMetadata(20));
        public int ControlsWidth
        {
            get { return (int)GetValue(ControlsWidthValProperty); }
            set { SetValue(ControlsWidthValProperty, value); }
        }

        public static readonly DependencyProperty ControlsFontSizeValProperty =
           DependencyProperty.Register("ControlsFontSize", typeof(int), typeof(InternetHistoryDataPager),
               new PropertyMetadata(20));

        public int ControlsFontSize
        {
            get { return (int)GetValue(ControlsFontSizeValProperty); }
            set { SetValue(ControlsFontSizeValProperty, value); }
        }
        #endregion

        #region propertyes
        /// <summary>
        /// Number of pages built by the last GeneratePages run; it equals Pages.Count and is the
        /// upper bound for CurrentPageNumber.
        /// </summary>
        private int PageCount = 0;

        private List<InternetHistoryEntry> _CurrentPage;
        /// <summary>
        /// Null when the source is empty; every set raises PropertyChanged, even when the same list
        /// is assigned again.
        /// </summary>
        public List<InternetHistoryEntry> CurrentPage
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
        /// Изменение ItemsSource
        /// </summary>
        private static void ItemsSourceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InternetHistoryDataPager numericUpDown = (InternetHistoryDataPager)d;
            var list = e.NewValue as List<InternetHistoryEntry>;

            // Only a non-null list replaces the source, so setting the dependency property to null
            // leaves the existing pages in place.
            if (numericUpDown != null && list != null)
            {
                numericUpDown.ItemsSource = e.NewValue as List<InternetHistoryEntry>;
            }
        }
        /// <summary>
        /// The stored dependency property value is never read back; the ItemsSource getter returns
        /// the private field that the callback fills.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register("ItemsSource", typeof(List<InternetHistoryEntry>), typeof(InternetHistoryDataPager),
            new UIPropertyMetadata(new List<InternetHistoryEntry>(), ItemsSourceChangedCallback));

        private List<InternetHistoryEntry> _ItemsSource;
        /// <summary>
        /// Every assignment rebuilds all pages and resets the view to the first page.
        /// </summary>
        public List<InternetHistoryEntry> ItemsSource
        {
            get { return _ItemsSource; }
            set
            {
                _ItemsSource = value;
                GeneratePages();
            }
        }



        private int _CurrentPageNumber;
        /// <summary>
        /// Holds 0 when there are no pages. Because it is public, it may hold an out-of-range
        /// value, which GoPage_Click clamps before use.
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

        public static readonly DependencyProperty ItemsPerPageProperty =
            DependencyProperty.Register("ItemsPerPage", typeof(int), typeof(InternetHistoryDataPager),
            new UIPropertyMetadata(10));
        public int ItemsPerPage
        {
            get { return (int)GetValue(ItemsPerPageProperty); }
            set { SetValue(ItemsPerPageProperty, value); }
        }


        /// <summary>
        /// Создает страницы с данными для DataPager
        /// </summary>
        private void GeneratePages()
        {
            if (ItemsSource != null)
            {
                if (ItemsSource.Count == 0)
                {
                    PageCount = 0;
                    CurrentPage = null;
                    CurrentPageNumber = 0;
                    Pages = new List<List<InternetHistoryEntry>>();
                    return;
                }

                // Rounds up so a partial last page is kept, for example 25 entries at 10 per page
                // give Ceiling(2.5) = 3 pages.
                PageCount = (int)Math.Ceiling((double)(ItemsSource.Count) / ItemsPerPage);
                Pages = new List<List<InternetHistoryEntry>>();

                for (int i = 0; i < PageCount; i++)
                {
                    List<InternetHistoryEntry> temp = new List<InternetHistoryEntry>();
                    for (int j = 0; j < ItemsPerPage; j++)
                    {
                        // Ends the last page early: with 25 entries, page index 2 stops at j = 5
                        // because 20 + 5 exceeds the last index 24, leaving 5 entries.
                        if (((i * ItemsPerPage) + j) > ItemsSource.Count - 1)
                        {
                            break;
                        }
                        temp.Add(ItemsSource[(i * ItemsPerPage) + j]);
                    }
                    Pages.Add(temp);
                }
                // CurrentPage is set before CurrentPageNumber, so listeners receive the page
                // change notification first.
                CurrentPage = Pages[0];
                CurrentPageNumber = 1;
            }
        }
        /// <summary>
        /// Null until a non-null source is assigned and empty after an empty one, which is why
        /// every handler checks both conditions.
        /// </summary>
        private List<List<InternetHistoryEntry>> Pages;
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        #region button_clicks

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
                // The number is clamped to 1..PageCount first because the page index is derived from it.
                CurrentPageNumber = CurrentPageNumber - 1 < 1 ? 1 : Math.Min(CurrentPageNumber - 1, PageCount);
                CurrentPage = Pages[CurrentPageNumber - 1];
            }
        }
        private void NextPage_Click(object sender, RoutedEventArgs e)
        {
            if (Pages != null && Pages.Count > 0)
            {
                // Stays on the last page at the end, for example with PageCount 3 and the current
                // page 3, 3 + 1 > 3 keeps the number at 3.
                CurrentPageNumber = CurrentPageNumber + 1 > PageCount ? PageCount : Math.Max(CurrentPageNumber + 1, 1);
                CurrentPage = Pages[CurrentPageNumber - 1];
            }
        }

        private void LastPage_Click(object sender, RoutedEventArgs e)
        {
            if (Pages != null && Pages.Count > 0)
            {

                // Pages.Count equals PageCount, so PageCount - 1 is the last valid index.
                CurrentPage = Pages[PageCount - 1];
                CurrentPageNumber = PageCount;
            }
        }

        private void GoPage_Click(object sender, RoutedEventArgs e)
        {
            if (Pages != null && Pages.Count > 0)
            {
                // Clamps the number to 1..PageCount before it becomes an index, so 0 shows the
                // first page and 9 with 3 pages shows page 3.
                if (CurrentPageNumber < 1)
                {
                    CurrentPageNumber = 1;
                }
                else if (CurrentPageNumber > PageCount)
                {
                    CurrentPageNumber = PageCount;
                }
                CurrentPage = Pages[CurrentPageNumber - 1];
            }
        }
        #endregion
    }
}
