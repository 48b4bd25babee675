/*
 * Invisible interactor that adds no behaviors of its own and keeps the z value it is given.
 */
namespace Tobii.EyeX.Interaction.Core.Interactors
{
    using System;

    using Tobii.Tech.NETCommon.Mathematics;

    public class Occluder : InvisibleInteractor
    {
        public Occluder(IntPtr rootWindowHandle, string parentId, Rectangle bounds, int z) : base(rootWindowHandle, parentId, bounds, z)
        {
        }
    }
}
