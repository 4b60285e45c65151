namespace IPhoneRecovery.Models.Dashlane
{
    /// <summary>
    /// The photos and videos list views import this namespace; a namespace only exists with a type in it.
    /// </summary>
    public static class DashlaneNamespace
    {
    }
}
