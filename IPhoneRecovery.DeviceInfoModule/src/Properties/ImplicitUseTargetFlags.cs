using System;

namespace IPhoneRecovery.DeviceInfoModule.Properties
{
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default equals Itself (1), and WithMembers combines Itself and Members into 3.
        /// </summary>
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }
}
