/*
 * Supplies the library with seat details and a password fixed at construction, returning the same
 * stored references on every call rather than reloading them.
 */
using TIMSS.Client.Implementation.Security.Authentication;
using TIMSS.Security.Network;

namespace PersonifyConnector
{
	public class StaticSeatInformationProvider : ISeatInformationProvider
	{
		private SeatInformation _seatInformation;
		private string _password;

		public StaticSeatInformationProvider(SeatInformation seatInformation, string password)
		{
			_seatInformation = seatInformation;
			_password = password;
		}

		public string GetPassword()
		{
			return _password;
		}

		public SeatInformation GetSeatInformation()
		{
			return _seatInformation;
		}
	}
}
