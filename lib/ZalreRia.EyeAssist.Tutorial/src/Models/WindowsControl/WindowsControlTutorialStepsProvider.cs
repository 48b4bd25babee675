namespace ZalreRia.EyeAssist.Tutorial.Models.WindowsControl
{
    using System.Collections.Generic;
    using Common.Extensions;
    using SharedComponents.Localization;

    /// <summary>
    /// A tutorial step: its page name and the translation keys of its title and text.
    /// </summary>
    public class TutorialStep
    {
        public TutorialStep(string name)
        {
            Name = name;
            TitleKey = name + ".Title";
            TextKey = name + ".Text";
        }

        public string Name { get; private set; }

        public string TitleKey { get; private set; }

        public string TextKey { get; private set; }
    }

    /// <summary>
    /// The steps of the Windows Control tutorial, by page name, in their order.
    /// </summary>
    public class WindowsControlTutorialStepsProvider
    {
        public WindowsControlTutorialStepsProvider(ILocalizedResources localizedResources)
        {
            LocalizedResources = localizedResources;
            TutorialSteps = new Dictionary<string, TutorialStep>();
            foreach (var name in typeof(WindowsControlTutorialStepName).GetConstFieldValues<string>(false, WindowsControlTutorialStepName.Root) ?? new string[0])
            {
                TutorialSteps.Add(name, new TutorialStep(name));
            }
        }

        public ILocalizedResources LocalizedResources { get; private set; }

        public IDictionary<string, TutorialStep> TutorialSteps { get; private set; }
    }
}
