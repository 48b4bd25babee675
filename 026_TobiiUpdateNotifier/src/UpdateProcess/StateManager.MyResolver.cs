using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;

namespace Tobii.UpdateNotifier.UpdateProcess
{
	//This needs to be handled while files have the "Tobii.Cx.Popup." namespace.
	internal sealed class MyResolver : DataContractResolver
	{
		private readonly Dictionary<string, XmlDictionaryString> dictionary =
			new Dictionary<string, XmlDictionaryString>();

		public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
		{
			if (typeName == "Tobii.Cx.Popup.UpdateNotifier.UpdateProcess.State")
			{
				return typeof(State);
			}

			// Names written by TryResolveType are looked up as namespace plus type name in this
			// assembly or mscorlib; otherwise the XML namespace is used where an assembly name would go.
			Type resolved = Type.GetType(typeNamespace + "." + typeName);
			if (resolved != null)
			{
				return resolved;
			}

			return Type.GetType(typeName + ", " + typeNamespace);
		}

		/// <summary>
		/// Always succeeds, writing the CLR type name and CLR namespace as the contract name.
		/// </summary>
		public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
		{
			typeName =
			new XmlDictionaryString(XmlDictionary.Empty, type.Name, 0);

			typeNamespace =
			new XmlDictionaryString(XmlDictionary.Empty, type.Namespace, 0);

			// Caches the strings by name; the cache is never read here, and a type name equal to
			// some namespace would share one entry.
			if (!dictionary.ContainsKey(type.Name))
			{
				dictionary.Add(type.Name, typeName);
			}

			if (!dictionary.ContainsKey(type.Namespace))
			{
				dictionary.Add(type.Namespace, typeNamespace);
			}

			return true;
		}
	}
}
