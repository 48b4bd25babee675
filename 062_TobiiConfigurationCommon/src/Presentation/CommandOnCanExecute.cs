/*
 * Delegate that decides whether a command can run for a given parameter.
 */
using System.Diagnostics.CodeAnalysis;

namespace Tobii.Configuration.Common.Presentation
{
    /// <summary>
    /// Suppresses one code-analysis design rule for this delegate type.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "Using relaycommand pattern from the MVVM world.")]
    public delegate bool CommandOnCanExecute(object parameter);
}
