/*
 * Kinds of SMS database file a device can have, including an unknown kind.
 */
namespace IPhoneRecovery.MessagesModule.Services
{
    public enum SmsDbFileType
    {
        IOS456,
        IOS78,
        UNKNOWN
    }
}
