/*
 * Holds one logout entry from configuration: a required LogoutURL attribute that also serves as
 * the entry's key.
 */
using System.Configuration;

namespace PersonifyConnector
{
	public class LogoutConfigurationElement : ConfigurationElement
	{

		[ConfigurationProperty("LogoutURL", IsRequired = true, IsKey = true)]
		public string LogoutURL
		{
			get { return (string)base["LogoutURL"]; }
			set { base["LogoutURL"] = value; }
		}


	}
}
