namespace ZalreRia.EyeAssist.Client.Taskbar
{
    public enum TaskbarSize
    {
        Small,
        Medium,
        Large
    }
}
