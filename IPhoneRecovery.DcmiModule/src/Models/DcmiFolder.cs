/*
 * Model for one folder of Dcmi items, exposing them both as a raw ObservableCollection and as a
 * filtered ICollectionView for binding. The constructor wraps the collection in a
 * CollectionViewSource with ApplyFilter as its filter. Setting Filter runs that filter again over
 * every item, and replacing Dcmis points the source at the new collection and raises change
 * notifications for both collection properties. Filter works as a small text format: "all" or
 * "deleted", optionally followed by "+" and search text that is matched against ZFilename.
 */
using System.ComponentModel;
using System.Windows.Data;
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Util;
using System;
using System.Collections.ObjectModel;

namespace IPhoneRecovery.DcmiModule.Models
{
        public class DcmiFolder : BaseNotifyPropertyChanged
        {
                private ObservableCollection<Dcmi> dcmis;
                private string filter;
                private bool containsDeletedDcmis;
                private bool isChecked;

                public bool IsVideosFolder { get; set; }

                public string Name { get; set; }

                public DcmiFolder()
                {
                        // The collection is created before the source, so AllDcmis has a view to
                        // return as soon as the constructor finishes.
                        dcmis = new ObservableCollection<Dcmi>();
                        CvsDcmis = new CollectionViewSource();
                        CvsDcmis.Source = dcmis;
                        CvsDcmis.Filter += ApplyFilter;
                }

                public string Filter
                {
                        get { return filter; }
                        set
                        {
                                filter = value;
                                OnFilterChanged();
                        }
                }

                private void OnFilterChanged()
                {
                        // Refresh makes the view call ApplyFilter again for every item in the
                        // source.
                        CvsDcmis.View.Refresh();
                }

                private void ApplyFilter(object sender, FilterEventArgs e)
                {
                        // The cast holds because the source is only ever the ObservableCollection
                        // of Dcmi set here or in the Dcmis setter.
                        Dcmi dcmi = (Dcmi) e.Item;
                        // A null or empty filter accepts every item.
                        if (String.IsNullOrEmpty(Filter) || Filter.Length == 0)
                        {
                                e.Accepted = true;
                                return;
                        }
                        if (Filter.Equals("deleted"))
                        {
                                //Filter on Deleted with empty search box
                                if (dcmi.Recovered == true)
                                {
                                        e.Accepted = true;
                                        return;
                                }
                                e.Accepted = false;
                        }
                        else if (Filter.Equals("all"))
                        {
                                //Filter on All with empty search box
                                e.Accepted = true;
                                return;
                        }
                        else if (Filter.StartsWith("deleted+"))
                        {
                                //Filter on Deleted with not empty search box
                                var searchedText = Filter.Substring(Filter.IndexOf("deleted+") + 8);
                                if (dcmi.Recovered == true)
                                {
                                        // The ZFilename match ignores case, so "cat" also matches
                                        // "CAT.MOV". Only items that pass both the Recovered check
                                        // and this match are accepted.
                                        if (dcmi.ZFilename.Contains(searchedText, StringComparison.OrdinalIgnoreCase))
                                        {
                                                e.Accepted = true;
                                                return;
                                        }
                                        e.Accepted = false;
                                }
                                e.Accepted = false;
                        }
                        else if (Filter.StartsWith("all+"))
                        {
                                //Filter on All with not empty search box
                                var searchedText = Filter.Substring(Filter.IndexOf("all+") + 4);
                                if (dcmi.ZFilename.Contains(searchedText, StringComparison.OrdinalIgnoreCase))
                                {
                                        e.Accepted = true;
                                        return;
                                }
                                e.Accepted = false;
                        }
                }

                internal CollectionViewSource CvsDcmis { get; set; }

                public ICollectionView AllDcmis
                {
                        // Bindings should use this filtered view. Dcmis shows every item, whatever
                        // the filter.
                        get { return CvsDcmis.View; }
                }

                public bool ContainsDeletedDcmis
                {
                        get { return containsDeletedDcmis; }
                        set
                        {
                                containsDeletedDcmis = value; 
                                OnPropertyChanged("ContainsDeletedDcmis");
                        }
                }

                public bool NotContainsDeletedDcmis
                {
                        // Always the negation of ContainsDeletedDcmis, derived on every read. Its
                        // setter stores nothing.
                        get { return !ContainsDeletedDcmis; }
                        private set {  }
                }

                public ObservableCollection<Dcmi> Dcmis
                {
                        get { return dcmis; }
                        set
                        {
                                dcmis = value; 
                                // Points the view source at the new collection, so the existing
                                // filter handler also applies to it; then both properties are
                                // notified, since the view may have changed.
                                CvsDcmis.Source = dcmis;
                                OnPropertyChanged("Dcmis");
                                OnPropertyChanged("AllDcmis");
                        }
                }

                public bool IsChecked
                {
                        get { return isChecked; }
                        set
                        {
                                // Changes only the folder's own flag. The view code sets each
                                // contained Dcmi separately.
                                isChecked = value;
                                OnPropertyChanged("IsChecked");
                        }
                }
        }
}
