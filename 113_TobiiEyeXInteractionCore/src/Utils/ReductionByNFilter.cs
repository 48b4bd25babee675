/*
 * Passes every nth call: with n 3, the first and second calls return false and the third returns
 * true, repeating.
 */
namespace Tobii.EyeX.Interaction.Core.Utils
{
    public class ReductionByNFilter
    {
        private readonly int _n;
        private long _i;

        public ReductionByNFilter(int n)
        {
            _n = n;
        }
        
        public bool Filter()
        {
            _i++;
            return _i % _n == 0;
        }
    }
}
