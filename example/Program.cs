/*
 * Runs the connector's customer flows once from the command line and prints one labelled line per
 * call, using the in-memory SSO and IMS services that live in this process. It starts the
 * connection from the current directory and prints the seat and logout URLs. It then registers the
 * given customer and ties it to TIMSS id 000000123 with sub id 0. Next come the login, lookup and
 * page-URL calls, and then service.SignIn produces an encrypted customer token. That token feeds
 * decryption, the identifier lookup and finally LogoutUser. The password change sits after the
 * token lines, so every earlier Login uses the original password.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using PersonifyConnector;
using PersonifyConnector.IMServiceWS;
using PersonifyConnector.SSOLoginWS;
using TIMSS;
using TIMSS.Security.Network;

namespace PersonifyConnector.Example
{
	// A web site's part, against the stand-in SSO, IMS and TIMSS of stubs/: one line for each result
	public class Program
	{
		public static int Main(string[] args)
		{
			// Fewer than three arguments prints the usage and ends with exit code 1; any arguments
			// past the third are ignored.
			if (args.Length < 3)
			{
				Console.WriteLine("usage: dotnet run --project example -- USERNAME PASSWORD EMAIL");
				return 1;
			}
			string username = args[0], password = args[1], email = args[2];
			// Only passed on to the URL builders and the reset calls; the program never opens it.
			string returnUrl = "http://localhost:8080/Default.aspx";

			// Comes first because PersonifyInitializer.SeatInformationProvider is null until
			// Initialize sets it, and the next line reads it; the tests expect Connection_Start to
			// do that setting.
			ConnectionProvider.Connection_Start(Directory.GetCurrentDirectory());
			SeatInformation seat = PersonifyInitializer.SeatInformationProvider.GetSeatInformation();
			Console.WriteLine("Connection_Start: " + PersonifyInitializer.PhysicalConfigPath + ", seat " + string.Join("/", seat.AssociationName, seat.EnvironmentName, seat.AppTypeName, seat.VersionName, seat.DatabaseName, seat.Login));
			Console.WriteLine("Logouts: " + string.Join(" ", LogoutConfigurationSection.GetInstance().Logouts.Cast<LogoutConfigurationElement>().Select(x => x.LogoutURL)));

			Console.WriteLine("SSOCustomerRegister: " + SSOProvider.SSOCustomerRegister(username, password, email, "First", "Last"));
			// Needs the registration above, since the identifier is stored against an existing
			// username; the token lookup further down reads it back.
			Console.WriteLine("TIMSSCustomerIdentifierSet: " + SSOProvider.TIMSSCustomerIdentifierSet(username, "000000123", 0));
			Console.WriteLine("Login: " + SSOProvider.Login(username, password));
			Console.WriteLine("CheckUserName: " + SSOProvider.CheckUserName(username));
			Console.WriteLine("IsEmailInSSO: " + SSOProvider.IsEmailInSSO(email).UserExists);

			Console.WriteLine("ConstructSSOURL: " + SSOProvider.ConstructSSOURL(returnUrl));
			Console.WriteLine("ConstructSSOForgotUsernameURL: " + SSOProvider.ConstructSSOForgotUsernameURL(returnUrl));
			Console.WriteLine("ConstructSSOForgotPasswordURL: " + SSOProvider.ConstructSSOForgotPasswordURL(returnUrl));
			Console.WriteLine("ConstructSSOURLForAutoLogin: " + SSOProvider.ConstructSSOURLForAutoLogin(returnUrl, username, password, false));

			// Does the login page's part: the VendorPassword and VendorBlock settings serve as the
			// hex AES key and IV, and a fresh session token is encrypted with them. A wrong
			// password gives null, which then flows into the calls below.
			string ct = service.SignIn(ConfigurationManager.AppSettings["VendorPassword"], ConfigurationManager.AppSettings["VendorBlock"], username, password);
			Console.WriteLine("SSO sign-in (stand-in), ct: " + ct);
			Console.WriteLine("CustomerTokenDecrypt: " + SSOProvider.CustomerTokenDecrypt(ct));
			Console.WriteLine("TIMSSCustomerIdentifierGet: " + SSOProvider.TIMSSCustomerIdentifierGet(ct));

			Console.WriteLine("isStaff: " + SSOProvider.isStaff("000000123", 0));
			// The key is the master id and the sub id joined by a bar. The first isStaff runs
			// before this, so the two lines show the result without and with the role. The role
			// stays in the static dictionary for the rest of the process.
			IMService.CustomerRoles["000000123|0"] = new[] { "Employee" };
			Console.WriteLine("isStaff after the Employee role (stand-in IMS): " + SSOProvider.isStaff("000000123", 0));

			// From here on, only the password with 2 appended logs in.
			Console.WriteLine("ChangePassword: " + SSOProvider.ChangePassword(username, password, password + "2"));
			Console.WriteLine("Login with the new password: " + SSOProvider.Login(username, password + "2"));
			Console.WriteLine("SendResetPasswordToEmail: " + SSOProvider.SendResetPasswordToEmail(email, returnUrl));
			Console.WriteLine("SendResetUsernameToEmail: " + SSOProvider.SendResetUsernameToEmail(email, returnUrl));

			// Removes the session held for this token, so the lookup on the next line is expected
			// to give null and prints (none).
			SSOProvider.LogoutUser(ct);
			Console.WriteLine("LogoutUser, then TIMSSCustomerIdentifierGet: " + (SSOProvider.TIMSSCustomerIdentifierGet(ct) ?? "(none)"));
			return 0;
		}
	}
}
