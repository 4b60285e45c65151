namespace IPhoneRecovery.ApplicationSettings.Licence
{
    /// <summary>
    /// The value is the number of devices the licence allows: it is compared with the registered
    /// device count, and the higher of the DNA and EDD results wins. Modules name the same state
    /// differently; those names are aliases of one value. The order inside a group fixes the name
    /// ToString shows (Free, Trial, Full, EnterpriseComm): with more than 32 names it is the one
    /// the binary search over the values lands on.
    /// </summary>
    public enum LicenseMode
    {
        // Unlicensed and refused: no device slot. EDD reports a refused code as Invalid, the
        // licence window treats None as refused, and the main window opens the licence window for
        // WithoutLicenseFree. The list views name this free state after the Family purchase it offers.
        None = 0,
        Invalid = None,
        WithoutLicenseFree = None,
        Family = None,
        Fam = None,
        FamilyEvaluation = None,
        Premium = None,
        Free = None,

        GUI_Commercial_SingleUser = 1,
        Personal = 2,

        // The free trial, with its device slots and slot dialogs. The list views name it after the
        // Enterprise purchase it offers.
        TrialMode = 3,
        SessionTrial = TrialMode,
        Enterprise = TrialMode,
        Ent = TrialMode,
        TrialEnterprise = TrialMode,
        ForTrial = TrialMode,
        Trial = TrialMode,
        PremiumPlusExpired = TrialMode,
        EntDiscountedTry = TrialMode,

        Debug = 4,
        // Family licence, from EDD or from Software DNA.
        ER211 = 5,
        GUI_Commercial_Family = ER211,
        Unlimited = 6,
        RegisteredOnIPhone = 7,
        Full = RegisteredOnIPhone,
        Production = 8,
        ProductActive = 9,

        // Enterprise licence, from Software DNA or from EDD.
        GUI_Commercial_Enterprise = 10,
        EnterpriseComm = GUI_Commercial_Enterprise,
        FullEnterpriseER211E = GUI_Commercial_Enterprise,

        ProductDemo = 11,
        Back_And_Restore = 12,
        Back_And_Restore_Wifi = 13
    }
}
