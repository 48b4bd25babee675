using System;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    public static class AntiAliasingFilterExtensions
    {
        /// <summary>
        /// Create a sample pattern from a shape and a filter.
        /// </summary>
        /// <param name="filter">The antialiasing filter to create</param>
        /// <param name="shape">The 'stencil' shape to sample</param>
        /// <param name="densityX">X sample distance</param>
        /// <param name="densityY">Y sample distance</param>
        /// <returns>A sampling pattern</returns>
        /// <exception cref="NotImplementedException">Sampling pattern not found</exception>
        public static ISamplePattern Create(
            this AntiAliasingFilter filter, Shape shape, float densityX, float densityY)
        {
            // Only the diamond and grid patterns use the densities. Nearest point samples the
            // bounds centre, and box samples the centre plus the four corners. Unknown filters
            // throw NotImplementedException.
            switch (filter)
            {
                case AntiAliasingFilter.NearestPointFilter:
                    return new SinglePointSamplePattern(shape);

                case AntiAliasingFilter.SuperSamplingBoxFilter:
                    return new BoxSamplePattern(shape);

                case AntiAliasingFilter.SuperSamplingDiamondFilter:
                    return new DiamondSamplePattern(shape, densityX, densityY);

                case AntiAliasingFilter.SuperSamplingGridFilter:
                    return new GridSamplePattern(shape, densityX, densityY);
                
                default:
                    throw new NotImplementedException("filter");
            }
        }
    }
}
