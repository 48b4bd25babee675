namespace Tobii.Tech.NETCommon.Hooks
{
    using System;

    /// <summary>
    ///     Interface representing a hook sink, where the implementation provides its own reaction when
    ///     data is received on the sink.
    /// </summary>
    /// <typeparam name="T">The data type processed by the hook sink.</typeparam>
    public interface IHookSink<in T>
    {
        /// <summary>
        ///     Processes data received from the hook source. No data marshalling in between.
        /// </summary>
        /// <param name="message">The Windows message received by the hook source (<c>WM_XXX</c>).</param>
        /// <param name="data">The data received from the hook source.</param>
        /// <param name="callbackLresult">This value is directly returned by the underlying hook function.</param>
        void OnDataReceived(int message, T data, out int callbackLresult);

        /// <summary>
        ///     Handle errors from <see cref="IHookSource{T}" /> instance reporting the hook.
        /// </summary>
        /// <param name="exception">
        ///     Any error as reported by server in the form of an exception; returned by the callback hook
        ///     function.
        /// </param>
        void OnError(Exception exception);
    }
}
