/*
 * Builds a name-to-type map of input token classes once, in the constructor, by scanning every
 * assembly already loaded in the current AppDomain for types carrying InputTokenAttribute. Lookups
 * then go through TryGetInputTokenType, and assemblies loaded later are never seen.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis
{
    public class InputTokenTypeProvider
    {
        private readonly Dictionary<string, Type> _inputTokenTypes = new Dictionary<string, Type>();

        public InputTokenTypeProvider()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    foreach (var type in assembly.GetTypes())
                    {
                        if (type.TryGetAttribute<InputTokenAttribute>(false, out var tokenAttribute))
                        {
                            // Without a Name, the class name minus "InputToken" is used, so
                            // KeyboardInputToken registers as "Keyboard".
                            string name = tokenAttribute.Name ?? type.Name.Replace("InputToken", String.Empty);
                            // Add throws on a duplicate name. The catch below swallows that too,
                            // which skips the rest of that assembly's types.
                            _inputTokenTypes.Add(name, type);
                        }
                    }
                }
                catch
                {
                    //Unable to scan.
                    //Likely an wrong formated assembly that throws on GetTypes().
                }
            }
        }

        /// <summary>
        /// Names are matched exactly against the stored keys.
        /// </summary>
        public bool TryGetInputTokenType(string inputTokenName, out Type inputTokenType)
        {
            return _inputTokenTypes.TryGetValue(inputTokenName, out inputTokenType);
        }
    }
}
