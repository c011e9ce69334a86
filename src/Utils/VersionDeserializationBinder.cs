using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Utils
{
	public sealed class VersionDeserializationBinder : SerializationBinder
	{
		/// <summary>
		/// Bind decoded type with assembly denoted in AssemblyQualifiedName.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName)
		{
			if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName))
			{
				// Every type resolves against the executing assembly, whatever assembly the stream
				// named.
				assemblyName = Assembly.GetExecutingAssembly().FullName;
				// Generic collection names embed their type arguments' assembly names, so those
				// are rewritten inside the string and resolved without appending an assembly.
				if (typeName.Contains("System.Collections.Generic"))
				{
					// Map generic type arguments from Assembly-CSharp to the current assembly
					typeName = typeName.Replace("Assembly-CSharp", "RailRoute");
					return Type.GetType(typeName);
				}
				return Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
			}
			// Returns null when either name is empty.
			return null;
		}
    }
}
