/*
 * Declares showing XML toasts now or at a scheduled time, and clearing a scheduled toast by its
 * id.
 */
using System;

namespace Tobii.Tech.NETCommon.UWP
{
    public interface IToastManager
    {
        void ShowToast(string xmlString, DateTime? timeoutToStayInActionCenter = null);

        void ShowScheduledToast(string xmlString, DateTimeOffset time, string toastId);

        void ClearScheduledToast(string toastId);
    }
}
