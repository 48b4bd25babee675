/*
 * Defines the sink that the static Logger forwards its formatted messages to, with critical,
 * debug, error, info and warning levels.
 */
namespace ZalreRia.SharedComponents.WordPrediction
{
    using System;

    public interface ILogger
    {
        void Critical(string message);

        void Debug(string message);

        void Error(string message);

        void Error(Exception exception);

        void Error(string message, Exception exception);

        void Info(string message);

        void Warning(string message);
    }
}
