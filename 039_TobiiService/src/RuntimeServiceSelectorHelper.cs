/*
 * Passes the static runtime service lookup through an instance interface and returns its list
 * unchanged.
 */
using System.Collections.Generic;

namespace Tobii.Service
{
    internal sealed class RuntimeServiceSelectorHelper : IRuntimeServiceSelectorHelper

    {
        public List<string> Select()
        {
            return RuntimeServiceSelector.Select();
        }
    }
}
