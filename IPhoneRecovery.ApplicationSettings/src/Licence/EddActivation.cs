namespace IPhoneRecovery.ApplicationSettings.Licence
{
    /// <summary>
    /// The EDD licence API's answer, e.g. {"license":"valid"} or {"license":"invalid","error":"expired"}.
    /// </summary>
    public class EddActivation
    {
        public string License { get; set; }

        public string Error { get; set; }
    }
}
