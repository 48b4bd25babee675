/*
 * Registers the assembly holding a given view type with Caliburn.Micro's assembly source so its
 * views can be located; the Contains check keeps repeated calls from adding the same assembly
 * twice.
 */
using System.Reflection;
using Caliburn.Micro;

namespace Tobii.EyeX.Interaction.Core.Bootstrapping
{
    public static class CaliburnHelper
    {
        public static void AddAllViewsInAssemblyContaining(System.Type view)
        {
            var assembly = Assembly.GetAssembly(view);
            if (!AssemblySource.Instance.Contains(assembly))
            {
                AssemblySource.Instance.Add(assembly);
            }
        }
    }
}
