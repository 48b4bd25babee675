/*
 * ILogger implementation that forwards each level to Logging.Log, mapping Critical to Fatal and
 * Warning to Warn.
 */
using ZalreRia.SharedComponents.WordPrediction.Utilities;

namespace ZalreRia.SharedComponents.WordPrediction
{
    using System;
    using ZalreRia.SharedComponents.WordPrediction.Models.Prediction;

	public class WordPredictionLogger : ILogger
	{
		public void Critical(string message)
		{
			Logging.Log.Fatal(message);
		}

		public void Debug(string message)
		{
			Logging.Log.Debug(message);
		}

		public void Error(string message)
		{
			Logging.Log.Error(message);
		}

		public void Error(Exception exception)
		{
			// Passes an empty message, so the exception alone carries the detail.
			Logging.Log.Error(String.Empty, exception);
		}

		public void Error(string message, Exception exception)
		{
			Logging.Log.Error(message, exception);
		}

		public void Info(string message)
		{
			Logging.Log.Info(message);
		}

		public void Warning(string message)
		{
			Logging.Log.Warn(message);
		}
	}
}
