/*
 * A runnable feature named "Notification dismiss" whose run and halt steps do nothing; it passes
 * null to the RunnableBase constructor.
 */
using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.ActionCenter
{
	public class NotificationDismissFeature : RunnableBase
	{
		public NotificationDismissFeature()
			: base(null)
		{
		}

		protected override string FeatureName
		{
			get { return "Notification dismiss"; }
		}

		protected override void OnHalt()
		{
		}

		protected override void OnRun()
		{
		}
	}
}
