/*
 * Abstract predicate over one input token; a pattern removes the tokens for which Evaluate returns
 * false before matching.
 */
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL
{
    public abstract class TilFilterBase
    {
        public abstract bool Evaluate(InputToken token);
    }
}
