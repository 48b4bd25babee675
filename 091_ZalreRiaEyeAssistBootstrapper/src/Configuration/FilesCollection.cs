namespace ZalreRia.EyeAssist.Bootstrapper.Configuration
{
	public class FilesCollection : ElementCollection<FileElement>
	{
	}
}
