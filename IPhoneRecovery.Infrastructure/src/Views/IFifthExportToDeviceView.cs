/*
 * Declares three layout setters, the same three that the rating window declares.
 */
namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IFifthExportToDeviceView
    {
        void SetNotRatedLayout();
        void SetLowRatingLayout();
        void SetHighRatingLayout();
    }
}
