/*
 * Style id constants. Most use nameof, so each value equals the constant's name, and renaming a
 * constant changes the string that layouts must match.
 */
namespace Briteza.Keyboard.Core.ViewModel.Style.Utilities
{
    public static class StyleIds
    {
        public const string EmojiKey = nameof(EmojiKey);

        public const string MultipleEmojisKey = nameof(MultipleEmojisKey);

        public const string DarkKey = nameof(DarkKey);

        /// <summary>
        /// Unlike the others, this value differs from its member name: a layout must use NumpadKey,
        /// not NumberPadKey.
        /// </summary>
        public const string NumberPadKey = "NumpadKey";

        public const string NavigationKey = nameof(NavigationKey);

        public const string InnerPredictionKey = nameof(InnerPredictionKey);

        public const string LeftmostPredictionKey = nameof(LeftmostPredictionKey);

        public const string RightmostPredictionKey = nameof(RightmostPredictionKey);

        public const string LeftmostPredictionKeyWithScrolling = nameof(LeftmostPredictionKeyWithScrolling);

        public const string RightmostPredictionKeyWithScrolling = nameof(RightmostPredictionKeyWithScrolling);

        public const string LeftPredictionScrollingKey = nameof(LeftPredictionScrollingKey);

        public const string RightPredictionScrollingKey = nameof(RightPredictionScrollingKey);
    }
}
