// Stand-in for the TIMSS framework, the host program that the library starts; not the real framework.
// It only keeps the seat that it is started with, as the framework does before it logs in.
namespace TIMSS.Security.Network
{
	public class SeatInformation
	{
		public string AssociationName { get; set; }
		public string EnvironmentName { get; set; }
		public string AppTypeName { get; set; }
		public string VersionName { get; set; }
		public string DatabaseName { get; set; }
		public string Login { get; set; }
	}
}

namespace TIMSS.Client.Implementation.Security.Authentication
{
	using TIMSS.Security.Network;

	public interface ISeatInformationProvider
	{
		string GetPassword();
		SeatInformation GetSeatInformation();
	}
}

namespace TIMSS
{
	using TIMSS.Client.Implementation.Security.Authentication;

	public static class PersonifyInitializer
	{
		public static string PhysicalConfigPath { get; private set; }
		public static ISeatInformationProvider SeatInformationProvider { get; private set; }

		public static void Initialize(string physicalConfigPath, ISeatInformationProvider provider)
		{
			PhysicalConfigPath = physicalConfigPath;
			SeatInformationProvider = provider;
		}
	}
}
