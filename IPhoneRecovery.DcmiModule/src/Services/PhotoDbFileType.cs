/*
 * Numbers photo database layouts by iOS version, with unknown and special values last.
 */
namespace IPhoneRecovery.DcmiModule.Services
{
    public enum PhotoDbFileType
    {
        IOS456 = 0,
        IOS7_V1 = 1,
        IOS7_V2 = 2,
        IOS7_V3 = 3,
        IOS8 = 4,
        IOS83 = 5,
        UNKNOWN = 6,
        SPECIAL = 7
    }
}
