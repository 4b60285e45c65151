/*
 * Contract for recovered rows: row id, recovered flag, equality test.
 */
namespace IPhoneRecovery.Models
{
    public interface IRecoveryObject
    {
        bool IsEqual(IRecoveryObject recoveryObject);
        bool Recovered { set; }
        long RowId { get; set; }
    }
}
