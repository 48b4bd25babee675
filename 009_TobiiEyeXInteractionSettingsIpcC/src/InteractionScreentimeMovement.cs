namespace Tobii.EyeX.Interaction.Settings.IpcContract
{
    public class InteractionScreentimeMovement
    {
        public int RemainingShare;
        public int CurrentMovement;
        public int AverageMovement;

        public InteractionScreentimeMovement()
        {
        }

        public InteractionScreentimeMovement(int remainingShare, int currentMovement, int averageMovement)
        {
            RemainingShare = remainingShare;
            CurrentMovement = currentMovement;
            AverageMovement = averageMovement;
        }
    }
}
