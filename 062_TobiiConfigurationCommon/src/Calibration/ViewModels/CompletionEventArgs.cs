/*
 * Event arguments that carry an optional input value together with a TaskCompletionSource, which a
 * handler completes to pass a result back to the code that raised the event. The
 * one-type-parameter form fixes the result type to object.
 */
using System;
using System.Threading.Tasks;

namespace Tobii.Configuration.Common.Calibration.ViewModels;

public class CompletionEventArgs<TIn> : CompletionEventArgs<TIn, object>
{
	public CompletionEventArgs(TaskCompletionSource<object> taskCompletionSource)
		: base(taskCompletionSource)
	{
	}

	public CompletionEventArgs(TaskCompletionSource<object> taskCompletionSource, TIn value)
		: base(taskCompletionSource, value)
	{
	}
}
public class CompletionEventArgs<TIn, TOut> : EventArgs
{
	public TIn Value { get; private set; }

	public TaskCompletionSource<TOut> Source { get; private set; }

	/// <summary>
	/// Value is left at its default for TIn when this constructor is used.
	/// </summary>
	public CompletionEventArgs(TaskCompletionSource<TOut> taskCompletionSource)
	{
		this.Source = taskCompletionSource;
	}

	public CompletionEventArgs(TaskCompletionSource<TOut> taskCompletionSource, TIn value)
	{
		this.Source = taskCompletionSource;
		this.Value = value;
	}
}
