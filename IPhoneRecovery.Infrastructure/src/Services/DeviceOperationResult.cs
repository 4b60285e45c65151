/*
 * Pairs a DeviceOperationResultType value with an integer ResultCode.
 */
namespace IPhoneRecovery.Infrastructure.Services
{
    public class DeviceOperationResult 
    {
        public DeviceOperationResultType DeviceOperationResultType  { set; get; }
        public int ResultCode  { set; get; }
    }
}
