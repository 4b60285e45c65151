namespace IPhoneRecovery.ApplicationSettings.Common
{
    /// <summary>
    /// A module button: enabled when its module found data.
    /// </summary>
    public interface IButtonView
    {
        void EnableButton();

        void DisableButtonNoData();

        void DisableButtonScanningData();
    }
}
