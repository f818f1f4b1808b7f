/*
 * Wraps a remote single sign-on web service and a separate identity-management service as static
 * calls. All endpoints, vendor credentials and key material are read once from appSettings into
 * static fields. Each public method builds a fresh service proxy, points it at the configured URL,
 * passes the vendor username and password, and folds the reply into a string, bool or null. Vendor
 * tokens come either from the service's own encryption or from local encryption of a timestamped,
 * pipe-delimited payload. The Construct methods append these tokens to page URLs along with the
 * vendor identifier.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PersonifyConnector
{
	public class SSOProvider
	{
		//**** TIMSS CONFIGURATION ENTRIES ***************************
		private static string SSOWebReferenceURL = System.Configuration.ConfigurationManager.AppSettings["SSOWebReferenceURL"];
		private static string IMSWebReferenceURL = System.Configuration.ConfigurationManager.AppSettings["IMSWebReferenceURL"];
		private static string VendorUserName = System.Configuration.ConfigurationManager.AppSettings["VendorUsername"];
		/// <summary>
		/// VendorPassword doubles as the hex-encoded key for local encryption and VendorBlock as
		/// the hex IV, so each must hold an even number of hex digits.
		/// </summary>
		private static string VendorPassword = System.Configuration.ConfigurationManager.AppSettings["VendorPassword"];
		private static string VendorBlock = System.Configuration.ConfigurationManager.AppSettings["VendorBlock"];
		private static string VendorIdentifier = System.Configuration.ConfigurationManager.AppSettings["VendorIdentifier"];

		/// <summary>
		/// Static initializers run in textual order, so this must stay above the three URLs built
		/// from it. The base is joined directly to page names, so it needs its trailing separator.
		/// A missing key leaves just the bare page name, since concatenating null yields an empty
		/// string.
		/// </summary>
		private static string SSO_BASE_URL = System.Configuration.ConfigurationManager.AppSettings["SSO_BASE_URL"];
		private static string SSOLoginURL = SSO_BASE_URL + "Login.aspx";
		private static string SSOForgotUsernameURL = SSO_BASE_URL + "ForgotUsername.aspx";
		private static string SSOForgotPasswordURL = SSO_BASE_URL + "ForgotPassword.aspx";

		#region COMMON CODE
		//***************************************************************************
		public static string Login(string username, string password)
		{
			// The customer id is returned only when a reply exists, reports success and carries a
			// non-empty id. Every other outcome gives null, so a bad password and a missing reply
			// look the same to the caller.
			SSOLoginWS.service sso = new SSOLoginWS.service();
			sso.Url = SSOWebReferenceURL;
			SSOLoginWS.CustomerAuthenticateAndGetCustomerIdResult result = sso.CustomerAuthenticateAndGetId(VendorUserName, VendorPassword, username, password);
			if (result != null
				&& result.Result
				&& !(string.IsNullOrEmpty(result.CustomerId))
			)
			{
				return result.CustomerId;
			}
			return null;
		}
		//***************************************************************************
		public static bool IsUsernameInSSO(string Email)
		{
			// A disabled account is reported as not existing, so this is true only for an enabled
			// account the service says exists. CheckUserName makes the same lookup without the
			// disabled check.
			SSOLoginWS.service sso = new SSOLoginWS.service();

			sso.Url = SSOWebReferenceURL;

			SSOLoginWS.SSOCustomerGetResult result = sso.SSOCustomerGetByUsername(VendorUserName, VendorPassword, Email);
			if (result != null && !result.DisableAccountFlag)
			{
				return result.UserExists;
			}

			return false;
		}

        public static SSOLoginWS.SSOCustomerGetResult IsEmailInSSO(string Email)
        {
            // Returns the whole reply for enabled accounts and null for disabled or missing ones.
            // SSOCustomerGetByEmail queries the same endpoint but ignores the disabled flag.
            SSOLoginWS.service sso = new SSOLoginWS.service();

            sso.Url = SSOWebReferenceURL;

            SSOLoginWS.SSOCustomerGetResult result = sso.SSOCustomerGetByEmail(VendorUserName, VendorPassword, Email);
            if (result != null && !result.DisableAccountFlag)
            {
                return result;
            }

            return null;
        }
		//***************************************************************************
		public static string ConstructSSOURL(string strSSORedirectUrl)
		{
			// The token is appended as returned; a null token leaves the vt value empty.
			string vendorToken = GetVendorToken(strSSORedirectUrl);
			var ssoUrl = SSOLoginURL + "?vi=" + VendorIdentifier + "&vt=" + vendorToken;
			return ssoUrl;
		}
		public static string ConstructSSOForgotUsernameURL(string strSSORedirectUrl)
		{
			string vendorToken = GetVendorToken(strSSORedirectUrl);
			string ssoUrl = SSOForgotUsernameURL + "?vi=" + VendorIdentifier + "&vt=" + vendorToken;
			return ssoUrl;
		}
		public static string ConstructSSOForgotPasswordURL(string strSSORedirectUrl)
		{
			string vendorToken = GetVendorToken(strSSORedirectUrl);
			string ssoUrl = SSOForgotPasswordURL + "?vi=" + VendorIdentifier + "&vt=" + vendorToken;
			return ssoUrl;
		}
		//***************************************************************************
		public static string GetVendorToken(string returnUrl)
		{
			// The service encrypts a payload of the form timestamp|returnUrl. For example, a
			// returnUrl of /home gives seventeen timestamp digits, a pipe, then /home. An empty
			// token is treated like no reply and returns null.
			SSOLoginWS.service sso = new SSOLoginWS.service();
			sso.Url = SSOWebReferenceURL;
			SSOLoginWS.VendorTokenEncryptResult result = sso.VendorTokenEncrypt(VendorUserName, VendorPassword, VendorBlock, GetTimeStamp() + "|" + returnUrl);
			if (result != null && !(string.IsNullOrEmpty(result.VendorToken)))
			{
				return result.VendorToken;
			}
			return null;
		}

		public static string GetVendorToken(string returnUrl, string User, string Password, bool RememberMe)
		{
			SSOLoginWS.service sso = new SSOLoginWS.service();
			sso.Url = SSOWebReferenceURL;
			// Unlike the one-argument overload, this encrypts locally. The payload is
			// timestamp|returnUrl|user|password|True or False, keyed by VendorPassword with
			// VendorBlock as the IV.
			string vendorToken = Encrypt(GetTimeStamp() + "|" + returnUrl + "|" + User + "|" + Password + "|" + Convert.ToString(RememberMe), VendorPassword, VendorBlock);
			if (vendorToken != null && !string.IsNullOrEmpty(vendorToken))
			{
				return vendorToken;
			}
			return null;
		}

		private static string Encrypt(string text, string password, string block)
		{
			SymmetricAlgorithm sra = null;
			MemoryStream ms = null;
			CryptoStream cstream = null;
			try
			{
				// RijndaelManaged defaults to a 128-bit block, CBC mode and PKCS7 padding. The IV
				// decoded from block must therefore be 16 bytes, and the key 16, 24 or 32 bytes.
				// The output rounds the UTF-8 length up to a multiple of 16, so 20 bytes become
				// 32.
				sra = new RijndaelManaged();

				// The capacity is only a starting size; the stream grows as ciphertext is written.
				ms = new MemoryStream(text.Length);
				cstream = new CryptoStream(ms, sra.CreateEncryptor(FromHexaDecimal(password), FromHexaDecimal(block)), CryptoStreamMode.Write);

				System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
				byte[] data = encoding.GetBytes(text);

				cstream.Write(data, 0, data.Length);
				// Closing the crypto stream flushes the final padded block into ms; reading ms
				// before this would miss that block.
				cstream.Close();
				return ToHexaDecimal(ms.ToArray());
			}
			finally
			{
				// Clear wipes the algorithm's key and IV from memory.
				sra.Clear();
				ms.Close();
			}
		}


		private static string ToHexaDecimal(byte[] bytes)
		{
			if (bytes == null)
			{
				return "";
			}
			else
			{
				StringBuilder sb = new StringBuilder();
				int end = bytes.Length;
				for (int i = 0; i <= end - 1; i++)
				{
					// {0,2:x} pads to width two with a leading space, which Replace turns into
					// zero. Byte 10 formats as " a" and becomes "0a", so every byte gives exactly
					// two lowercase digits.
					sb.Append(string.Format("{0,2:x}", bytes[i]).Replace(" ", "0"));
				}
				return sb.ToString();
			}
		}

		private static byte[] FromHexaDecimal(string hexadecimal)
		{
			// Null or empty input returns null rather than an empty array.
			if (hexadecimal == null || hexadecimal.Length == 0)
			{
				return null;
			}
			else
			{
				// Tests the low bit of the length, so "abc" (length 3) is rejected before any
				// parsing.
				bool oddNumberOfCharacters = (hexadecimal.Length & 1) == 1;
				if (oddNumberOfCharacters)
				{
					throw new Exception("The hexadecimal string must have an even length (2 characters per byte).");
				}

				int end = hexadecimal.Length;
				byte[] bytes = new byte[end / 2];
				// Steps two characters at a time, so "a1ff" gives bytes 0xa1 and 0xff. A non-hex
				// pair makes Convert.ToByte throw a FormatException.
				for (int i = 0; i <= end - 2; i += 2)
				{
					string byteAsHexaDecimal = hexadecimal.Substring(i, 2);
					bytes[i / 2] = Convert.ToByte(byteAsHexaDecimal, 16);
				}

				return bytes;
			}
		}

		private static string GetAsTwoDigits(int number)
		{
			// Uses the same pad-and-replace step as ToHexaDecimal: 7 becomes " 7" and then "07",
			// while two-digit numbers pass through unchanged.
			return string.Format("{0,2:d}", number).Replace(" ", "0");
		}

		private static string GetAsThreeDigits(int number)
		{
			// Pads milliseconds to three digits, so 5 becomes "005" and 42 becomes "042".
			return string.Format("{0,3:d}", number).Replace(" ", "0");
		}

		private static string GetTimeStamp()
		{
			StringBuilder sb = new StringBuilder();
			// Uses local time, not UTC. Year, month, day, 24-hour hour, minute, second and
			// millisecond are joined with no separators, giving 17 digits for a four-digit year.
			DateTime now = System.DateTime.Now;
			sb.Append(now.Year);
			sb.Append(GetAsTwoDigits(now.Month));
			sb.Append(GetAsTwoDigits(now.Day));
			sb.Append(GetAsTwoDigits(now.Hour));
			sb.Append(GetAsTwoDigits(now.Minute));
			sb.Append(GetAsTwoDigits(now.Second));
			sb.Append(GetAsThreeDigits(now.Millisecond));
			return sb.ToString();
		}

		//***************************************************************************

		#endregion

		#region Auto Login from API script
		public static string ConstructSSOURLForAutoLogin(string strSSORedirectUrl, string UserId, string Password, bool RememberMe)
		{
			// This token carries the user's credentials in encrypted form. The AutoLogin page URL
			// is built here from the base rather than from a static field.
			string vendorToken = GetVendorToken(strSSORedirectUrl, UserId, Password, RememberMe);
			var ssoUrl = SSO_BASE_URL + "AutoLogin.aspx" + "?vi=" + VendorIdentifier + "&vt=" + vendorToken;
			return ssoUrl;
		}
		#endregion

		#region code specific to this API

		//***************************************************************************
		public static string CustomerTokenDecrypt(string ct)
		{
			SSOLoginWS.service sso = new SSOLoginWS.service();
			sso.Url = SSOWebReferenceURL;
			// Both calls are made before either reply is checked. The decrypted token is returned
			// only when the validity check succeeds and decryption yields a non-empty value;
			// otherwise the result is null.
			SSOLoginWS.SSOCustomerTokenIsValidResult result = sso.SSOCustomerTokenIsValid(VendorUserName, VendorPassword, ct);
			SSOLoginWS.CustomerTokenDecryptResult customerTokenDecryptResult = sso.CustomerTokenDecrypt(VendorUserName, VendorPassword, VendorBlock, ct);
			if (result != null && result.Result && customerTokenDecryptResult != null && !string.IsNullOrEmpty(customerTokenDecryptResult.CustomerToken))
			{
				return customerTokenDecryptResult.CustomerToken;
			}
			return null;
		}

		//***************************************************************************
		public static string TIMSSCustomerIdentifierGet(string ct)
		{
			SSOLoginWS.service sso = new SSOLoginWS.service();

			sso.Url = SSOWebReferenceURL;

			// An empty token skips the service call and returns null.
			if (!string.IsNullOrEmpty(ct))
			{
				SSOLoginWS.TIMSSCustomerIdentifierGetResult result = sso.TIMSSCustomerIdentifierGet(VendorUserName, VendorPassword, ct);
				if (result != null && !string.IsNullOrEmpty(result.CustomerIdentifier))
				{
					return result.CustomerIdentifier;
				}
			}
			return null;
		}


		//***************************************************************************
		public static bool SSOCustomerRegister(string username, string password, string email, string firstname, string lastname)
		{
			SSOLoginWS.service sso = new SSOLoginWS.service();

			sso.Url = SSOWebReferenceURL;

			// Only username, email and password must be non-empty for the call to happen; first
			// and last names pass through unchecked.
			if (!string.IsNullOrEmpty(username)
				&& !string.IsNullOrEmpty(email)
				&& !string.IsNullOrEmpty(password))
			{
				SSOLoginWS.SSOCustomerRegisterResult result = sso.SSOCustomerRegister(VendorUserName, VendorPassword, username, password, email, firstname, lastname);
				if (result != null && result.Result)
				{
					return true;
				}
			}

			return false;
		}


		//***************************************************************************
		public static bool SSOCustomerUpdatePassword(string email, string password)
		{
			SSOLoginWS.service sso = new SSOLoginWS.service();

			sso.Url = SSOWebReferenceURL;

			// Returns false without calling the service if either value is empty.
			if (!string.IsNullOrEmpty(email)
				&& !string.IsNullOrEmpty(password))
			{
				SSOLoginWS.SSOCustomerUpdateResult result = sso.SSOCustomerUpdatePassword(VendorUserName, VendorPassword, email, password);
				if (result != null && result.Result)
				{
					return true;
				}
			}
			return false;
		}


		//***************************************************************************
		public static bool SSOCustomerUpdateUsername(string email, string username)
		{
			SSOLoginWS.service sso = new SSOLoginWS.service();

			sso.Url = SSOWebReferenceURL;

			if (!string.IsNullOrEmpty(email)
				&& !string.IsNullOrEmpty(username))
			{
				SSOLoginWS.SSOCustomerUpdateResult result = sso.SSOCustomerUpdateUserName(VendorUserName, VendorPassword, email, username);
				if (result != null && result.Result)
				{
					return true;
				}
			}

			return false;
		}


		//***************************************************************************
		public static bool TIMSSCustomerIdentifierSet(string username, string mastercustomerid, int subcustomerid)
		{
			SSOLoginWS.service sso = new SSOLoginWS.service();

			sso.Url = SSOWebReferenceURL;

			if (!string.IsNullOrEmpty(username)
				&& !string.IsNullOrEmpty(mastercustomerid))
			{
				// The identifier is sent as the master and sub ids joined by a pipe, so master
				// "A100" with sub 0 becomes "A100|0". Success is judged by a non-empty identifier
				// in the reply.
				SSOLoginWS.VendorSSOCustomerIdentifierSetResult result = sso.TIMSSCustomerIdentifierSet(VendorUserName, VendorPassword, username, mastercustomerid + "|" + subcustomerid.ToString());
				if (result != null && !string.IsNullOrEmpty(result.CustomerIdentifier))
				{
					return true;
				}
			}

			return false;
		}

		//***************************************************************************
		public static bool SSOCustomerGetByEmail(string email)
		{
			SSOLoginWS.service sso = new SSOLoginWS.service();

			sso.Url = SSOWebReferenceURL;

			if (!string.IsNullOrEmpty(email))
			{
				SSOLoginWS.SSOCustomerGetResult result = sso.SSOCustomerGetByEmail(VendorUserName, VendorPassword, email);
				// Existence alone decides the result here, so disabled accounts still count,
				// unlike in IsEmailInSSO.
				if (result != null && result.UserExists)
				{
					return true;
				}
			}

			return false;
		}



		//***************************************************************************
		public static void LogoutUser(string ct)
		{
			SSOLoginWS.service sso = new SSOLoginWS.service();

			sso.Url = SSOWebReferenceURL;

			// The service's reply is discarded, so the caller gets no signal about the outcome.
			sso.SSOCustomerLogout(VendorUserName, VendorPassword, ct);
		}

		//***************************************************************************
		public static string SendResetPasswordToEmail(string email, string returnurl)
		{
			SSOLoginWS.service sso = new SSOLoginWS.service();

			sso.Url = SSOWebReferenceURL;

			// A token built from returnurl is passed with the vendor identifier. The service's
			// bool maps to the literal "Success" or "Failed".
			string vendorToken = GetVendorToken(returnurl);
			bool result = sso.SSOSendPasswordReset(VendorUserName, VendorPassword, email, VendorIdentifier, vendorToken);
			if (result)
				return "Success";
			else
				return "Failed";
		}

		//***************************************************************************
		public static string SendResetUsernameToEmail(string email, string returnurl)
		{
			SSOLoginWS.service sso = new SSOLoginWS.service();

			sso.Url = SSOWebReferenceURL;

			string vendorToken = GetVendorToken(returnurl);
			bool result = sso.SSOSendUsernameReset(VendorUserName, VendorPassword, email, VendorIdentifier, vendorToken);
			if (result)
				return "Success";
			else
				return "Failed";
		}

		//***************************************************************************
		public static bool isStaff(string MasterCustomerId, int SubCustomerId)
		{
			IMServiceWS.IMService service = new IMServiceWS.IMService();
			service.Url = IMSWebReferenceURL;
			// The identity service takes the same master|sub form used in
			// TIMSSCustomerIdentifierSet. A customer counts as staff when any role Value equals
			// "Employee" exactly, with case mattering.
			IMServiceWS.IMSCustomerRoleGetResult result = service.IMSCustomerRoleGetByTimssCustomerId(VendorUserName, VendorPassword, MasterCustomerId + "|" + SubCustomerId.ToString());
			if (result != null && result.CustomerRoles != null && result.CustomerRoles.Any(x => x.Value == "Employee"))
				return true;
			else
				return false;
		}

		//***************************************************************************
		public static bool ChangePassword(string username, string currentpassword, string confirmpassword)
		{
			SSOLoginWS.service sso = new SSOLoginWS.service();

			sso.Url = SSOWebReferenceURL;

			// The current password is verified first; the update by username with confirmpassword
			// runs only if that check succeeds.
			SSOLoginWS.CustomerAuthenticateAndGetCustomerIdResult result = sso.CustomerAuthenticateAndGetId(VendorUserName, VendorPassword, username, currentpassword);
			if (result.Result)
			{
				SSOLoginWS.SSOCustomerUpdateResult passResult = sso.SSOCustomerUpdatePasswordByUserName(VendorUserName, VendorPassword, username, confirmpassword);
				return passResult.Result;
			}
			else
				return false;
		}

		//***************************************************************************
		public static bool ChangeUserName(string email, string username)
		{
			SSOLoginWS.service sso = new SSOLoginWS.service();

			sso.Url = SSOWebReferenceURL;

			// Unlike SSOCustomerUpdateUsername, no emptiness check comes before the call, and the
			// reply's Result is returned directly.
			SSOLoginWS.SSOCustomerUpdateResult result = sso.SSOCustomerUpdateUserName(VendorUserName, VendorPassword, email, username);

			return result.Result;
		}

		//***************************************************************************
		public static bool CheckUserName(string username)
		{
			SSOLoginWS.service sso = new SSOLoginWS.service();

			sso.Url = SSOWebReferenceURL;

			// Disabled accounts still count as existing here, unlike in IsUsernameInSSO.
			SSOLoginWS.SSOCustomerGetResult result = sso.SSOCustomerGetByUsername(VendorUserName, VendorPassword, username);

			if (result != null && result.UserExists)
				return true;
			else
				return false;
		}

		#endregion
	}
}
