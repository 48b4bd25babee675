using System.Collections.Generic;

namespace Tobii.Tech.NETCommon.Input.Injection
{
    /// <summary>
    /// Key events injected together, in the order appended, so no other input comes between them.
    /// </summary>
    public class InjectionDataSeries
    {
        internal List<KeyboardInjectionData> Data { get; } = new List<KeyboardInjectionData>();

        public void Append(KeyboardInjectionData data)
        {
            Data.Add(data);
        }
    }
}
