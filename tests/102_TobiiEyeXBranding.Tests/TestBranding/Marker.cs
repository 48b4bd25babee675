namespace Tobii.EyeX.Branding.Test
{
    public class Marker
    {
    }
}
