/*
 * Runs App through SingleInstanceApplicationContext, which instead forwards the arguments when an
 * instance already runs in this logon session.
 */
using System;
using Tobii.GazeSelection.Common.InputArgument;
namespace Tobii.GazeSelection.Startup
{
    public static class EntryPoint
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var applicationContext = new SingleInstanceApplicationContext();
            applicationContext.Run(new App(), args, UniqueId.GazeSelectionSession);
        }
    }
}
