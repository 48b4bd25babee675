using System.Windows;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Interaction.Modules.Pointers
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
    }
}
