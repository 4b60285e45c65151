/*
 * Plain data holder for a message, an address, a row ID and a handle ID.
 */
namespace IPhoneRecovery.CallHistoryModule.Services
{
    public class CallHistoryDetails
    {
        
        public string msg;
        public string address;

        public int RowID;
      
        public int handleID;
    }
}
