using System;

namespace IPhoneRecovery.Models.Export
{
    /// <summary>
    /// Marks a property as an export column; columns are written in OrderIndex order.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CustomExportAttribute : Attribute
    {
        public int OrderIndex { get; set; }
    }
}
