/*
 * Exposes the configured logout entries as a collection under the Logout element. GetInstance
 * reads the section at LogoutConfigurationSection/Logouts and returns null when it is absent or of
 * another type.
 */
using System.Configuration;

namespace PersonifyConnector
{
	public class LogoutConfigurationSection : ConfigurationSection
	{
		[ConfigurationProperty("Logout")]
		public LogoutConfigurationElementCollection Logouts
		{
			get { return (LogoutConfigurationElementCollection)base["Logout"]; }
			set { base["Logout"] = value; }
		}

		public static LogoutConfigurationSection GetInstance()
		{
			return ConfigurationManager.GetSection("LogoutConfigurationSection/Logouts") as LogoutConfigurationSection;
		}
	}
}
