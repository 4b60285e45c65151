/*
 * Declares a nullable bool ShowDialog and three layouts: not rated, low rating and high rating.
 */
using System;

namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IRateExportExperienceWindow
    {
        Nullable<bool> ShowDialog();
        void SetNotRatedLayout();
        void SetLowRatingLayout();
        void SetHighRatingLayout();
    }
}
