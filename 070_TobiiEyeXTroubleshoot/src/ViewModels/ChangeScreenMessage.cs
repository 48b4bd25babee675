/*
 * Event-aggregator message naming the view-model type the main conductor should activate next.
 */
using System;

namespace Tobii.EyeX.Troubleshoot.ViewModels
{
    public class ChangeScreenMessage
    {
        public readonly Type ViewModelType;
        public ChangeScreenMessage(Type viewModelType)
        {
            ViewModelType = viewModelType;
        }
    }
}
