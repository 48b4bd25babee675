using System;
using System.Runtime.Serialization;

namespace Tobii.UpdateNotifier.UpdateProcess
{
	// This needs to be handled while files have the "Tobii.Cx.Popup." namespace.
	internal sealed class Version1ToVersion2DeserializationBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			// Maps the old full type name of State to the current type; every other type is
			// resolved from its assembly-qualified name.
			if (typeName == "Tobii.Cx.Popup.UpdateNotifier.UpdateProcess.State")
			{
				return typeof(State);
			}

			return Type.GetType(typeName + ", " + assemblyName);
		}
	}
}
