using System.Reflection;
using Caliburn.Micro;


namespace Tobii.EyeX.Interaction.Foundation.Bootstrapping
{
    public static class CaliburnHelper
    {
        /// <summary>
        /// Automatically add new assembly to <see cref="AssemblySource.Instance"/>. Useful for views, actions and converters. Do not use for ViewModels
        /// </summary>
        public static void AddAllViewsInAssemblyContaining(System.Type view)
        {
            var assembly = Assembly.GetAssembly(view);
            var assemblySource = AssemblySource.Instance;
            // Keeps each assembly in AssemblySource only once, so this can be called for several
            // types from the same assembly.
            if (!assemblySource.Contains(assembly))
            {
                assemblySource.Add(assembly);
            }
        }
    }
}
