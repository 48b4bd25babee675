/*
 * Runs actions on the current WPF application's dispatcher, synchronously with Invoke or queued
 * with BeginInvoke, and does nothing when the dispatcher is null.
 */
using System;
using System.Windows;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public class Invoker : IInvoker
    {
        public void Invoke(Action action)
        {
            Application.Current.Dispatcher?.Invoke(action);
        }

        public void BeginInvoke(Action action)
        {
            Application.Current.Dispatcher?.BeginInvoke(action);
        }
    }
}
