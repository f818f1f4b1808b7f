/*
 * Checks the connector's start-up against the test configuration. Connection_Start must hand
 * PersonifyInitializer its path and a seat provider whose fields and password match the configured
 * seat. The logout section must list its two URLs in the order they are configured.
 */
using System.Linq;
using PersonifyConnector;
using TIMSS;
using TIMSS.Client.Implementation.Security.Authentication;
using TIMSS.Security.Network;
using Xunit;

namespace PersonifyConnector.Tests
{
	public class ConnectionTests
	{
		[Fact]
		public void ConnectionStart_HandsTheFrameworkTheSeatOfAppConfig()
		{
			ConnectionProvider.Connection_Start("/sites/www/web.config");

			ISeatInformationProvider provider = PersonifyInitializer.SeatInformationProvider;
			SeatInformation seat = provider.GetSeatInformation();
			Assert.Equal("/sites/www/web.config", PersonifyInitializer.PhysicalConfigPath);
			// The password is not part of SeatInformation, so it is read from the provider and
			// compared in the same array.
			Assert.Equal(new[] { "TESTASSOC", "TEST", "WEB", "1.0", "TESTDB", "weblogin", "webpassword" },
				new[] { seat.AssociationName, seat.EnvironmentName, seat.AppTypeName, seat.VersionName, seat.DatabaseName, seat.Login, provider.GetPassword() });
		}

		[Fact]
		public void Logouts_ListsEachLogoutSettingInOrder()
		{
			var urls = LogoutConfigurationSection.GetInstance().Logouts.Cast<LogoutConfigurationElement>().Select(x => x.LogoutURL);

			Assert.Equal(new[] { "http://localhost:8082/Logout.aspx", "http://localhost:8083/Logout.aspx" }, urls);
		}
	}
}
