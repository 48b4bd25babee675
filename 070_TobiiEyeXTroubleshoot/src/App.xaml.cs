namespace Tobii.EyeX.Troubleshoot
{
    /// <summary>
    /// The troubleshooter; AppBootstrapper (a resource of App.xaml) starts it.
    /// </summary>
    public partial class App
    {
    }
}
