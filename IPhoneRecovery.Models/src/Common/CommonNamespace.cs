namespace IPhoneRecovery.Models.Common
{
    /// <summary>
    /// The call history list view model imports this namespace; a namespace only exists with a type in it.
    /// </summary>
    public static class CommonNamespace
    {
    }
}
