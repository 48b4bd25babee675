using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Windows;

namespace Tobii.EyeX.Mediation
{
    /// <summary>
    /// A cached window as the "status.windows" state lists it: handle, stacking value and bounds
    /// in pixels.
    /// </summary>
    public class WindowInfoWrapper : IPropertyBagConvertible
    {
        private readonly WindowInfoMgd2 _windowInfo;

        public WindowInfoWrapper(WindowInfoMgd2 windowInfo)
        {
            _windowInfo = windowInfo;
        }

        public ulong Hwnd => _windowInfo.hwnd;

        public IPropertyBag ConvertToPropertyBag()
        {
            return CreateBuilder().Build();
        }

        protected virtual PropertyBagBuilder CreateBuilder()
        {
            return new PropertyBagBuilder()
                .Add("Hwnd", Hwnd)
                .Add("Z", _windowInfo.z)
                .Add("Bounds", _windowInfo.winRect);
        }
    }

    /// <summary>
    /// A virtual window in the "status.windows" state, with the id its client gave it.
    /// </summary>
    public class VirtualWindowWrapper : WindowInfoWrapper
    {
        private readonly string _virtualWindowId;

        public VirtualWindowWrapper(WindowInfoMgd2 windowInfo, string virtualWindowId)
            : base(windowInfo)
        {
            _virtualWindowId = virtualWindowId;
        }

        protected override PropertyBagBuilder CreateBuilder()
        {
            return base.CreateBuilder().Add("VirtualWindowId", _virtualWindowId);
        }
    }
}
