using System;
using System.Threading.Tasks;

namespace Tobii.Tech.NETCommon.Processes
{
    public interface IProcessRunner : IDisposable
    {
        void Start();

        Task StopAsync();
    }
}
