namespace ZalreRia.SharedComponents.Application
{
    using System.Threading;
    using Logging;

    public static class SingleInstanceApplicationExtensions
    {
        /// <summary>
        /// Runs <paramref name="application"/> unless an instance named <paramref name="name"/>
        /// already runs (a named mutex tells); in that case <paramref name="args"/> are forwarded to
        /// that instance and this one ends. Returns the exit code of the run, or 0 when forwarded.
        /// </summary>
        public static int RunAsSingleInstance(this ISingleInstanceApplication application, string name, string[] args)
        {
            bool isFirstInstance;
            using (var mutex = new Mutex(false, name, out isFirstInstance))
            {
                if (!isFirstInstance)
                {
                    Log.Info("Another instance is running; forwarding the arguments to it.");
                    ArgumentInputDispatcher.Forward(name, args);
                    return 0;
                }

                using (var dispatcher = new ArgumentInputDispatcher(name))
                {
                    application.InitializeArgumentInputDispatching(dispatcher);
                    return application.Run();
                }
            }
        }
    }
}
