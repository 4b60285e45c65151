using System;

namespace IPhoneRecovery.DcmiModule.Annotations
{
    /// <summary>
    /// Can be appplied to symbols of types, fields, properties and methods.
    /// The value of this enumeration flags are used to mark an element
    /// as used by implicit way. This is only a runtime suppress information
    /// for the ReSharper.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Only entity marked with attribute considered used.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary> Indicates implicit access to the target.</summary>
        Access = 1,

        /// <summary> Indicates implicit assignment to the target.</summary>
        Assign = 2,

        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature. That means
        /// any unused constructor parameters will not be reported.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>
        /// Indicates implicit instantiation of a type.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }

    /// <summary>
    /// Specify what is considered used for the marked symbol.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// By default only types itself are considered used.
        /// </summary>
        Default = 1,

        /// <summary>
        /// Symbol to be analyzed and marked as used.
        /// </summary>
        Itself = 1,

        /// <summary>
        /// Members are considered as used. So it is e.g. possible
        /// to mark only interfaces as used.
        /// </summary>
        Members = 2,

        /// <summary>
        /// Only used in combination with a type.
        /// </summary>
        WithMembers = Members | Itself,
    }
}
