/*
 * Works out how to turn the last word the user typed into a predicted word: it finds the number of
 * trailing characters to delete and the remaining text to append. CreatePredictionResultItem first
 * handles an empty prediction, empty written text and an exact match. It then compares the last
 * word with the prediction character by character and derives both values from the position of the
 * first mismatch.
 */
namespace ZalreRia.SharedComponents.WordPrediction.Models.Prediction
{
    using System;
    using System.Linq;
    using ZalreRia.SharedComponents.WordPrediction.Utilities;

    public static class PredictionResultItemFactory
    {
        public static PredictionResultItem CreateEmptyPredictionResultItem()
        {
            // A no-op edit: nothing is removed and nothing is written.
            return new PredictionResultItem(0, string.Empty);
        }

        public static PredictionResultItem CreatePredictionResultItem(string writtenText, string predictedWord)
        {
            // The normalized text is used only for the emptiness test; the split below works on
            // the raw text.
            var normalizedWrittenText = Utilities.NormalizeInput(writtenText);
            if (string.IsNullOrEmpty(predictedWord))
            {
                return new PredictionResultItem(0, string.Empty);
            }

            if (string.IsNullOrEmpty(normalizedWrittenText))
            {
                // With no written text, the whole prediction is written and nothing is removed.
                return new PredictionResultItem(0, predictedWord);
            }

            // Splits only on spaces, so for "see you\r\ntom" the token is "you\r\ntom" at this
            // point.
            var lastWordInWrittenText = writtenText.Split(' ').Last();
            if (lastWordInWrittenText == predictedWord)
            {
                // An exact match of the raw last token needs no edit.
                return new PredictionResultItem(0, string.Empty);
            }

            var numberOfCharactersToRemove = 0;
            var textToWrite = predictedWord;

            if (!EndsWithNewLine(lastWordInWrittenText))
            {
                // Line breaks inside the token become spaces and only the part after them is kept,
                // so the written text "hi\r\nwor" is compared as "wor".
                lastWordInWrittenText = GetStringWithNoSpecialSymbols(lastWordInWrittenText).Split(' ').Last();
                // Example: typed "wrold" against "world" first differs at index 1, so 4 characters
                // are removed and "orld" is written; typed "wor" gives 0 and "ld"; typed "worlds"
                // gives 1 and "".
                numberOfCharactersToRemove = GetNumberOfCharactersToRemove(GetIndexOfFirstUnEqualCharacter(lastWordInWrittenText, predictedWord), lastWordInWrittenText, predictedWord);
                textToWrite = GetTextToWrite(predictedWord, lastWordInWrittenText, numberOfCharactersToRemove);
            }

            return new PredictionResultItem(numberOfCharactersToRemove, textToWrite);
        }

        private static bool EndsWithNewLine(string lastWordInWrittenText)
        {
            return lastWordInWrittenText.EndsWith(Environment.NewLine, StringComparison.OrdinalIgnoreCase) && !lastWordInWrittenText.EndsWith("\n", StringComparison.OrdinalIgnoreCase);
        }

        private static string GetStringWithNoSpecialSymbols(string text)
        {
            return text.Replace(Environment.NewLine, " ").Replace("\n", " ");
        }

        private static string GetTextToWrite(string predictedWord, string lastWordInWrittenText, int numberOfCharactersToRemove)
        {
            // Zero removals means the typed word is a prefix of the prediction, so only the rest
            // of the prediction is appended.
            if (numberOfCharactersToRemove == 0)
                return predictedWord.Substring(lastWordInWrittenText.Length, predictedWord.Length - lastWordInWrittenText.Length);

            // Keeps the matching prefix: start is the mismatch index, or the prediction length
            // when the typed word is longer.
            var start = lastWordInWrittenText.Length - numberOfCharactersToRemove;
            var length = predictedWord.Length - start;

            return predictedWord.Substring(start, length);
        }

        private static int GetNumberOfCharactersToRemove(int indexOfFirstUnEqualCharacter, string lastWordInWrittenText, string predictedWord)
        {
            if (indexOfFirstUnEqualCharacter == -1)
            {
                // The typed word runs past an otherwise matching prediction, so only its extra
                // tail is removed.
                if (lastWordInWrittenText.Length > predictedWord.Length)
                {
                    return lastWordInWrittenText.Length - predictedWord.Length;
                }
                return 0;
            }

            // Removes everything from the first mismatch to the end of the typed word.
            return lastWordInWrittenText.Length - indexOfFirstUnEqualCharacter;
        }

        /// <summary>
        /// Returns the first index where the two strings differ within their shared length, or -1
        /// when one is a prefix of the other or both are equal.
        /// </summary>
        private static int GetIndexOfFirstUnEqualCharacter(string string1, string string2)
        {
            var length = Math.Min(string1.Length, string2.Length);

            for (var i = 0; i < length; i++)
            {
                if (string1[i] != string2[i])
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
