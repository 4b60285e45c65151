/*
 * Links a videos button view to its view model by storing the injected view and pointing the
 * view's Model back at this instance, so the view and view model each hold a reference to the
 * other.
 */
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Win32;
using IPhoneRecovery.ApplicationSettings;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.DcmiModule.DcmiList;
using IPhoneRecovery.Infrastructure;
using IPhoneRecovery.Infrastructure.Controls;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Util;
using IPhoneRecovery.Models;
using System.Windows;

namespace IPhoneRecovery.DcmiModule.DcmiButton
{
    public class VideosButtonViewModel : IVideosButtonViewModel
    {
        /// <summary>
        /// The view is injected, then given this instance as its Model. With the singleton
        /// registration this wiring happens once.
        /// </summary>
        public VideosButtonViewModel(IVideosButtonView view)
        {
            View = view;
            // This runs after View is assigned, because it reads the View property; in the reverse
            // order View would still be null and this line would throw.
            View.Model = this;
        }

        #region IVideosButtonViewModel Members

        /// <summary>
        /// Assigning a different view here later does not set that view's Model; only the
        /// constructor makes that back-link.
        /// </summary>
        public IVideosButtonView View { get; set; }
     
        #endregion
    }
}
