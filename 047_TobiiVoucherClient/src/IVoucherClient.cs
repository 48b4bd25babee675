/*
 * Contract for a voucher client: configure it once through Init, then await typed responses built
 * from a VoucherRequest.
 */
using System.Threading.Tasks;

namespace Tobii.Voucher.Client
{
    public interface IVoucherClient
    {
        void Init(string uri, string sharedSeed, string sharedKeyForEncryption);
        Task<TResponse> RequestData<TResponse>(VoucherRequest voucherRequest) where TResponse : class;
    }
}
