using System.ComponentModel;
using IPhoneRecovery.ApplicationSettings;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.DcmiModule.DcmiList;
using IPhoneRecovery.Infrastructure.Utils;
using Xunit;

namespace IPhoneRecovery.Tests.Dialogs
{
    /// <summary>
    /// The rules behind the dialogs and the search that run without WPF: the feedback address
    /// check that enables Submit, and the search filter grammar on the photos list.
    /// </summary>
    public class DialogRulesTests
    {
        /// <summary>
        /// Only a bare address passes. An empty string, text with no @, and a display-name form
        /// with angle brackets are all rejected.
        /// </summary>
        [Theory]
        [InlineData("", false)]
        [InlineData("name.example.com", false)]
        [InlineData("Name <name@example.com>", false)]
        [InlineData("name@example.com", true)]
        public void FeedbackAddressEnablesSubmitOnlyWhenValid(string address, bool valid)
        {
            Assert.Equal(valid, EmailUtils.IsEmailAddress(address));
        }

        /// <summary>
        /// Stub view that keeps only the last argument passed to SetLicenseText in DeletedOnly. It
        /// stays null when the model never calls it. IsLicenseTextVisible reports the
        /// LicenseTextVisible flag, so a test controls whether the model should touch the text.
        /// </summary>
        private class PhotosView : IPhotosListView
        {
            public bool LicenseTextVisible;
            public bool? DeletedOnly;
            public IPhotosListViewModel Model { get; set; }
            public void Export(ExportTabEvent exportTabEvent, ref BackgroundWorker worker) { }
            public void SetLicenseTextVariables(int displayedDeleted, int totalDeleted, int displayedExisting, int totalExisting) { }
            public void SetLicenseText(bool isDeletedOnly) { DeletedOnly = isDeletedOnly; }
            public void SetVisibilityLicenseText(bool isVisible) { }
            public bool IsLicenseTextVisible() { return LicenseTextVisible; }
            public void UncheckAll() { }
        }

        /// <summary>
        /// Filters that start with "deleted", with or without a "+name" part, switch the text to
        /// deleted counts. Filters that start with "all" switch it back.
        /// </summary>
        [Theory]
        [InlineData("all", false)]
        [InlineData("deleted", true)]
        [InlineData("all+anna", false)]
        [InlineData("deleted+anna", true)]
        public void SearchFilterSwitchesTheLicenceTextToDeletedCounts(string filter, bool deletedOnly)
        {
            // The licence text is made visible first; otherwise the model leaves it alone, as the
            // next test shows.
            var view = new PhotosView { LicenseTextVisible = true };
            var model = new PhotosListViewModel(view);
            model.Filter = filter;
            Assert.Equal(deletedOnly, view.DeletedOnly);
        }

        [Fact]
        public void HiddenLicenceTextIsLeftAlone()
        {
            // LicenseTextVisible defaults to false, so even a "deleted" filter must not reach
            // SetLicenseText, and DeletedOnly stays null.
            var view = new PhotosView();
            new PhotosListViewModel(view).Filter = "deleted";
            Assert.Null(view.DeletedOnly);
        }
    }
}
