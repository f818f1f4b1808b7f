/*
 * Starts the client library for one configured seat: Connection_Start passes the config path plus
 * a provider that GetSeatInformation builds from appSettings keys. Those keys must be present
 * before the call, because a missing key leaves null in the matching field.
 */
using System.Configuration;
using TIMSS;
using TIMSS.Client.Implementation.Security.Authentication;
using TIMSS.Security.Network;

namespace PersonifyConnector
{
    public class ConnectionProvider
    {
        public static void Connection_Start(string PhysicalConfigPath)
        {
            TIMSS.PersonifyInitializer.Initialize(PhysicalConfigPath, GetSeatInformation());
        }

        public static ISeatInformationProvider GetSeatInformation()
        {
            SeatInformation si = new SeatInformation();
            si.AssociationName = ConfigurationManager.AppSettings["AssociationName"];
            si.EnvironmentName = ConfigurationManager.AppSettings["EnvironmentName"];
            si.AppTypeName = ConfigurationManager.AppSettings["AppTypeName"];
            si.VersionName = ConfigurationManager.AppSettings["VersionName"];
            si.DatabaseName = ConfigurationManager.AppSettings["DatabaseName"];
            si.Login = ConfigurationManager.AppSettings["Login"];
            // The password is kept out of the seat object and handed to the provider separately.
            string password = ConfigurationManager.AppSettings["Password"];

            return new StaticSeatInformationProvider(si, password);
        }
    }
}
