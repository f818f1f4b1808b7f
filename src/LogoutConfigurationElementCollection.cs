/*
 * Lets the logout section hold repeated LogoutSetting child elements, creating each as a
 * LogoutConfigurationElement and keying it by its LogoutURL.
 */
using System.Configuration;

namespace PersonifyConnector
{
	[ConfigurationCollection(typeof(LogoutConfigurationElement), AddItemName = "LogoutSetting")]
	public class LogoutConfigurationElementCollection : ConfigurationElementCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new LogoutConfigurationElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((LogoutConfigurationElement)element).LogoutURL;
		}
	}
}
