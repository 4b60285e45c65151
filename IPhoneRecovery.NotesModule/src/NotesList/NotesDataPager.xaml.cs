/*
 * Splits a collection of notes into fixed-size pages and exposes the page being shown, with first,
 * previous, next, last and go-to navigation. Assigning ItemsSource, directly or through the
 * ItemsSourceProperty callback, calls GeneratePages, which rebuilds Pages and PageCount and
 * returns to page one. The click handlers then move between the prebuilt pages, keeping the
 * one-based CurrentPageNumber and CurrentPage in step. Both raise PropertyChanged so bindings
 * refresh. Pages are cut using ItemsPerPage as it stands when ItemsSource is set.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using IPhoneRecovery.Models.Notes;

namespace IPhoneRecovery.NotesModule.NotesList
{
    public partial class NotesDataPager : UserControl, INotifyPropertyChanged
    {
        #region Constructors

        public NotesDataPager()
        {
            InitializeComponent();
            // _ItemsSource is still null at this point, so no pages are built until ItemsSource is
            // assigned.
            GeneratePages();
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Number of chunks in Pages; equals Pages.Count after each rebuild.
        /// </summary>
        int PageCount;
        /// <summary>
        /// One-based index of the shown page; 0 when the source is empty.
        /// </summary>
        int _CurrentPageNumber;
        ObservableCollection<ObservableCollection<Note>> Pages;
        ObservableCollection<Note> _ItemsSource;
        ObservableCollection<Note> _CurrentPage;

        #endregion

        #region Methods

        /// <summary>
        /// Does nothing when ItemsSource is null, so any earlier pages stay in place.
        /// </summary>
        private void GeneratePages()
        {
            if (ItemsSource != null)
            {
                // An empty source leaves CurrentPage null and the page number at 0; the navigation
                // handlers skip work because Pages.Count is 0.
                if (ItemsSource.Count == 0)
                {
                    PageCount = 0;
                    CurrentPage = null;
                    CurrentPageNumber = 0;
                    Pages = new ObservableCollection<ObservableCollection<Note>>();
                    return;
                }
                // Example: 23 notes at 10 per page gives Ceiling(2.3) = 3 pages.
                PageCount = (int)Math.Ceiling((double)ItemsSource.Count / (double)ItemsPerPage);
                Pages = new ObservableCollection<ObservableCollection<Note>>();
                for (int i = 0; i < PageCount; i++)
                {
                    ObservableCollection<Note> Page = new ObservableCollection<Note>();
                    for (int j = 0; j < ItemsPerPage; j++)
                    {
                        // Ends the last page early: for page index 2 of 23 notes, j = 3 reaches
                        // index 23, so that page holds 3 notes.
                        if (i * ItemsPerPage + j > ItemsSource.Count - 1)
                            break;
                        Page.Add(ItemsSource[i * ItemsPerPage + j]);
                    }

                    Pages.Add(Page);
                }
                // Every non-empty rebuild shows the first page.
                CurrentPage = Pages[0];
                CurrentPageNumber = 1;
            }
        }
        #endregion

        #region Dependency Properties

        public int ControlsWidth
        {
            get { return (int)GetValue(ControlsWidthValProperty); }
            set { SetValue(ControlsWidthValProperty, value); }
        }
        /// <summary>
        /// Defaults to 20, as ControlsFontSize does; neither value is read by this class.
        /// </summary>
        public static readonly DependencyProperty ControlsWidthValProperty =
            DependencyProperty.Register("ControlsWidth", typeof(int), typeof(NotesDataPager),
            new PropertyMetadata((int)20));

        public int ControlsFontSize
        {
            get { return (int)GetValue(ControlsFontSizeValProperty); }
            set { SetValue(ControlsFontSizeValProperty, value); }
        }
        public static readonly DependencyProperty ControlsFontSizeValProperty =
            DependencyProperty.Register("ControlsFontSize", typeof(int), typeof(NotesDataPager),
            new PropertyMetadata((int)20));

        #endregion

        #region bindable Properties
        public ObservableCollection<Note> CurrentPage
        {
            get { return _CurrentPage; }
            // Raises PropertyChanged on every assignment, even when the same page is set again.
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
        /// Forwards a new ObservableCollection&lt;Note&gt; to the ItemsSource property so pages are
        /// rebuilt; a null or other value is ignored, leaving the previous pages.
        /// </summary>
        private static void ItemsSourceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var Control = d as NotesDataPager;
            var items = e.NewValue as System.Collections.ObjectModel.ObservableCollection<Note>;
            if (Control != null && items != null)
            {
                Control.ItemsSource = e.NewValue as System.Collections.ObjectModel.ObservableCollection<Note>;
            }
        }
        /// <summary>
        /// Plain property backed by _ItemsSource, separate from ItemsSourceProperty; setting it
        /// rebuilds pages but raises no PropertyChanged.
        /// </summary>
        public ObservableCollection<Note> ItemsSource
        {
            get
            {
                return _ItemsSource;
            }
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
            get { return (int)GetValue(ItemsPerPageProperty); }
            set { SetValue(ItemsPerPageProperty, value); }
        }
        /// <summary>
        /// The registered default collection does not invoke the callback, so it never reaches
        /// _ItemsSource.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(System.Collections.ObjectModel.ObservableCollection<Note>),
            typeof(NotesDataPager), new UIPropertyMetadata(new System.Collections.ObjectModel.ObservableCollection<Note>(), ItemsSourceChangedCallback));

        /// <summary>
        /// Default of 10 notes per page; changing it later does not rebuild the pages.
        /// </summary>
        public static readonly DependencyProperty ItemsPerPageProperty =
            DependencyProperty.Register("ItemsPerPage", typeof(int), typeof(NotesDataPager), new UIPropertyMetadata((int)10));
        #endregion

        #region bindable Event handlers

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region EventHandlers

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
                // Clamps to 1..PageCount: from page 1 it stays at 1, and a number above the range,
                // say 7 with 3 pages, drops to 3.
                CurrentPageNumber = CurrentPageNumber - 1 < 1 ? 1 : Math.Min(CurrentPageNumber - 1, PageCount);
                CurrentPage = Pages[CurrentPageNumber - 1];
            }
        }

        private void NextPage_Click(object sender, RoutedEventArgs e)
        {
            if (Pages != null && Pages.Count > 0)
            {
                // Clamps to 1..PageCount: on the last page it stays put, and a number of 0 or
                // below moves to 1.
                CurrentPageNumber = CurrentPageNumber + 1 > PageCount ? PageCount : Math.Max(CurrentPageNumber + 1, 1);
                CurrentPage = Pages[CurrentPageNumber - 1];
            }
        }

        private void LastPage_Click(object sender, RoutedEventArgs e)
        {
            if (Pages != null && Pages.Count > 0)
            {
                // PageCount equals Pages.Count here, so this is the final chunk.
                CurrentPage = Pages[PageCount - 1];
                CurrentPageNumber = PageCount;
            }
        }

        /// <summary>
        /// Uses CurrentPageNumber as already set elsewhere and shows that page only when it lies
        /// within 1..Pages.Count; otherwise the shown page stays unchanged.
        /// </summary>
        private void GoPage_Click(object sender, RoutedEventArgs e)
        {
            if (Pages != null && CurrentPageNumber >= 1 && CurrentPageNumber <= Pages.Count)
            {
                CurrentPage = Pages[CurrentPageNumber - 1];
            }
        }
        #endregion

    }
}
