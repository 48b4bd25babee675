/*
 * Class-only attribute that marks input token types. Its optional Name sets the key under which
 * InputTokenTypeProvider registers the class.
 */
using System;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InputTokenAttribute
        : Attribute
    {
        #region Properties

        public String Name
        {
            get;
            set;
        }
        #endregion
    }
}
