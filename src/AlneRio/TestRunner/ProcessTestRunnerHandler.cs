/*
 * Configuration section handler that reads a runtime command and a framework type from the
 * section's attributes and builds a ProcessTestRunner from them.
 */
using System;
using System.Xml;
using System.Configuration;

namespace AlneRio.TestRunner
{
	public class ProcessTestRunnerHandler : IConfigurationSectionHandler
	{
		string _runtimeCommand;
		Type _frameworkType;
		
		#region IConfigurationSectionHandler Members
		
		/// <summary>
		/// Fields keep values from earlier calls when an attribute is absent. Type.GetType with
		/// true throws if the type cannot be found.
		/// </summary>
		public object Create(object parent, object configContext, XmlNode section)
		{
			XmlAttribute runtimeAttribute = section.Attributes["runtimeCommand"];
			if (runtimeAttribute != null) _runtimeCommand = runtimeAttribute.Value;
			
			XmlAttribute typeAttribute = section.Attributes["frameworkType"];
			if (typeAttribute != null) _frameworkType = Type.GetType(typeAttribute.Value, true);
			
			return new ProcessTestRunner(_frameworkType, _runtimeCommand);
		}
		
		#endregion
	}
}
