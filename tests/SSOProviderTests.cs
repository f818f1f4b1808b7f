using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using PersonifyConnector;
using PersonifyConnector.IMServiceWS;
using PersonifyConnector.SSOLoginWS;
using Xunit;

namespace PersonifyConnector.Tests
{
	// Each test has its own usernames: the stand-in SSO keeps one store for the whole run
	public class SSOProviderTests
	{
		private const string ReturnUrl = "http://localhost/back";

		/// <summary>
		/// VendorPassword and VendorBlock come from here; both are hex strings, used as the AES key
		/// and IV.
		/// </summary>
		private static string Setting(string key)
		{
			return ConfigurationManager.AppSettings[key];
		}

		private static bool Register(string username)
		{
			return SSOProvider.SSOCustomerRegister(username, "pw1", username + "@example.com", "First", "Last");
		}

		// The part of the URL after vt=, decrypted with the vendor key, must match the pattern
		private static void AssertPageUrl(string url, string page, string pattern)
		{
			// Fixes the SSO base, vi=7 and the page name; everything after vt= must be hex
			// ciphertext.
			string prefix = "http://localhost:8081/SSO/" + page + "?vi=7&vt=";
			Assert.StartsWith(prefix, url);
			using (Aes aes = Aes.Create())
			{
				aes.Key = Convert.FromHexString(Setting("VendorPassword"));
				// AES-CBC with the default PKCS7 padding. A wrong key or IV, or a tail that is not
				// hex, throws and so fails the test.
				byte[] text = aes.DecryptCbc(Convert.FromHexString(url.Substring(prefix.Length)), Convert.FromHexString(Setting("VendorBlock")));
				Assert.Matches(pattern, Encoding.ASCII.GetString(text));
			}
		}

		//***************************************************************************
		[Fact]
		public void Login_GivesTheIdForTheRightPasswordOnly()
		{
			Assert.True(Register("login1"));

			Assert.False(string.IsNullOrEmpty(SSOProvider.Login("login1", "pw1")));
			Assert.Null(SSOProvider.Login("login1", "wrong"));
		}

		[Fact]
		public void Lookups_FindARegisteredCustomerByUsernameAndEmail()
		{
			Register("lookup1");

			Assert.True(SSOProvider.IsUsernameInSSO("lookup1"));
			Assert.True(SSOProvider.CheckUserName("lookup1"));
			Assert.True(SSOProvider.IsEmailInSSO("lookup1@example.com").UserExists);
			Assert.True(SSOProvider.SSOCustomerGetByEmail("lookup1@example.com"));
			// No test registers any nobody name, so these negative lookups hold in any test order.
			Assert.False(SSOProvider.IsUsernameInSSO("nobody1"));
			Assert.False(SSOProvider.CheckUserName("nobody1"));
			Assert.False(SSOProvider.IsEmailInSSO("nobody1@example.com").UserExists);
			Assert.False(SSOProvider.SSOCustomerGetByEmail("nobody1@example.com"));
		}

		[Fact]
		public void Register_RefusesATakenUsernameOrAnEmptyEmail()
		{
			Assert.True(Register("reg1"));

			// A taken username must fail even when the email is new.
			Assert.False(SSOProvider.SSOCustomerRegister("reg1", "pw2", "other@example.com", "First", "Last"));
			// The empty email must be refused, and the next line confirms no reg2 customer was
			// stored.
			Assert.False(SSOProvider.SSOCustomerRegister("reg2", "pw1", "", "First", "Last"));
			Assert.False(SSOProvider.CheckUserName("reg2"));
		}

		//***************************************************************************
		[Fact]
		public void PageUrls_CarryAVendorTokenOfTimeStampAndReturnUrl()
		{
			// Exactly 17 digits, a bar and the return URL, with nothing after it.
			string pattern = @"^\d{17}\|http://localhost/back$";

			AssertPageUrl(SSOProvider.ConstructSSOURL(ReturnUrl), "Login.aspx", pattern);
			AssertPageUrl(SSOProvider.ConstructSSOForgotUsernameURL(ReturnUrl), "ForgotUsername.aspx", pattern);
			AssertPageUrl(SSOProvider.ConstructSSOForgotPasswordURL(ReturnUrl), "ForgotPassword.aspx", pattern);
		}

		[Fact]
		public void AutoLoginUrl_CarriesTheCredentialsEncryptedByTheLibrary()
		{
			// Username, password and the flag follow, the flag as bool.ToString writes it, here
			// True.
			AssertPageUrl(SSOProvider.ConstructSSOURLForAutoLogin(ReturnUrl, "auto1", "pw1", true), "AutoLogin.aspx", @"^\d{17}\|http://localhost/back\|auto1\|pw1\|True$");
		}

		//***************************************************************************
		[Fact]
		public void CustomerToken_GivesTheIdentifierSetForItsCustomer_UntilLogout()
		{
			Register("token1");
			Assert.True(SSOProvider.TIMSSCustomerIdentifierSet("token1", "000000123", 0));
			// SignIn returns the token in the encrypted form a page passes back. The lines below
			// expect SSOProvider to accept it both in that form and decrypted.
			string ct = service.SignIn(Setting("VendorPassword"), Setting("VendorBlock"), "token1", "pw1");

			string token = SSOProvider.CustomerTokenDecrypt(ct);
			Assert.False(string.IsNullOrEmpty(token));
			// Shows that CustomerTokenDecrypt really decrypted the token rather than passing ct
			// through.
			Assert.NotEqual(ct, token);
			// Master id 000000123 and sub id 0 come back joined as 000000123|0.
			Assert.Equal("000000123|0", SSOProvider.TIMSSCustomerIdentifierGet(ct));
			Assert.Equal("000000123|0", SSOProvider.TIMSSCustomerIdentifierGet(token));

			SSOProvider.LogoutUser(ct);
			Assert.Null(SSOProvider.TIMSSCustomerIdentifierGet(ct));
			// The service's own CustomerTokenDecrypt would still decrypt this ct, yet the test
			// expects null once the session is gone.
			Assert.Null(SSOProvider.CustomerTokenDecrypt(ct));
		}

		[Fact]
		public void TIMSSCustomerIdentifierSet_RefusesAnUnknownUsernameOrAnEmptyMasterId()
		{
			Register("ident1");

			Assert.False(SSOProvider.TIMSSCustomerIdentifierSet("nobody2", "000000124", 0));
			// An empty master id must be refused even for a known username.
			Assert.False(SSOProvider.TIMSSCustomerIdentifierSet("ident1", "", 0));
		}

		//***************************************************************************
		[Fact]
		public void ChangePassword_ChecksTheCurrentOne_AndTheNewOneLogsIn()
		{
			Register("pass1");

			// The wrong current password must be refused and leave pw1 in place for the next call.
			Assert.False(SSOProvider.ChangePassword("pass1", "wrong", "pw2"));
			Assert.True(SSOProvider.ChangePassword("pass1", "pw1", "pw2"));
			Assert.NotNull(SSOProvider.Login("pass1", "pw2"));
			Assert.Null(SSOProvider.Login("pass1", "pw1"));
			// An update by email needs no current password.
			Assert.True(SSOProvider.SSOCustomerUpdatePassword("pass1@example.com", "pw3"));
			Assert.NotNull(SSOProvider.Login("pass1", "pw3"));
		}

		[Fact]
		public void ChangeUsername_ByEmail_TheNewNameLogsIn()
		{
			Register("name1");
			Register("name2");

			// The change goes by email. The old name must then stop existing rather than stay as
			// an alias.
			Assert.True(SSOProvider.SSOCustomerUpdateUsername("name1@example.com", "name1b"));
			Assert.NotNull(SSOProvider.Login("name1b", "pw1"));
			Assert.False(SSOProvider.CheckUserName("name1"));
			Assert.True(SSOProvider.ChangeUserName("name2@example.com", "name2b"));
			Assert.NotNull(SSOProvider.Login("name2b", "pw1"));
		}

		//***************************************************************************
		[Fact]
		public void SendResetPasswordToEmail_SucceedsForAKnownEmailOnly()
		{
			Register("reset1");

			// Success and Failed are compared as exact strings.
			Assert.Equal("Success", SSOProvider.SendResetPasswordToEmail("reset1@example.com", ReturnUrl));
			Assert.Equal("Failed", SSOProvider.SendResetPasswordToEmail("nobody3@example.com", ReturnUrl));
		}

		[Fact]
		public void SendResetUsernameToEmail_SucceedsForAKnownEmailOnly()
		{
			Register("reset2");

			Assert.Equal("Success", SSOProvider.SendResetUsernameToEmail("reset2@example.com", ReturnUrl));
			Assert.Equal("Failed", SSOProvider.SendResetUsernameToEmail("nobody4@example.com", ReturnUrl));
		}

		[Fact]
		public void IsStaff_OnlyWithTheEmployeeRole()
		{
			// Roles are keyed master|sub. Replacing the array is enough, because each lookup reads
			// the dictionary afresh.
			IMService.CustomerRoles["000000456|0"] = new[] { "Member" };
			Assert.False(SSOProvider.isStaff("000000456", 0));

			// Member stays in the array, so Employee need not be the only role.
			IMService.CustomerRoles["000000456|0"] = new[] { "Member", "Employee" };
			Assert.True(SSOProvider.isStaff("000000456", 0));
		}
	}
}
