/*
 * Contract for controls that can be switched between selected and deselected.
 */
namespace IPhoneRecovery.Models
{
    public interface IBaseButton
    {
        void SelectButton();
        void DeSelectButton();
    }
}
