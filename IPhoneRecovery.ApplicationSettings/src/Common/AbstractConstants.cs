namespace IPhoneRecovery.ApplicationSettings.Common
{
    public abstract class AbstractConstants
    {
        /// <summary>The product version, named in crash reports.</summary>
        public const string Version = "ER211";
    }
}
