// Stand-in for the SSO web service (a sign-in service) and its web reference proxy, in-process; not the real
// service. Customers live in one in-memory store shared by every service. SignIn does the SSO login page's part.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PersonifyConnector.SSOLoginWS
{
	public class CustomerAuthenticateAndGetCustomerIdResult
	{
		public bool Result { get; set; }
		public string CustomerId { get; set; }
	}

	public class SSOCustomerGetResult
	{
		public bool UserExists { get; set; }
		public bool DisableAccountFlag { get; set; }
	}

	public class SSOCustomerRegisterResult
	{
		public bool Result { get; set; }
	}

	public class SSOCustomerUpdateResult
	{
		public bool Result { get; set; }
	}

	public class SSOCustomerTokenIsValidResult
	{
		public bool Result { get; set; }
	}

	public class SSOCustomerLogoutResult
	{
		public bool Result { get; set; }
	}

	public class VendorTokenEncryptResult
	{
		public string VendorToken { get; set; }
	}

	public class CustomerTokenDecryptResult
	{
		public string CustomerToken { get; set; }
	}

	public class TIMSSCustomerIdentifierGetResult
	{
		public string CustomerIdentifier { get; set; }
	}

	public class VendorSSOCustomerIdentifierSetResult
	{
		public string CustomerIdentifier { get; set; }
	}

	public class service
	{
		private class Customer
		{
			public string Username, Password, Email, FirstName, LastName, CustomerId, Identifier;
		}

		private static readonly object Store = new object();
		private static readonly List<Customer> Customers = new List<Customer>();
		private static readonly Dictionary<string, Customer> Sessions = new Dictionary<string, Customer>();
		private static readonly Dictionary<string, string> TokensByCt = new Dictionary<string, string>();
		private static int LastCustomerId;

		public string Url { get; set; }

		//***************************************************************************
		// The SSO login page's part: a customer signs in, and the page hands the site the encrypted customer token
		public static string SignIn(string vendorPassword, string vendorBlock, string username, string password)
		{
			lock (Store)
			{
				Customer customer = Customers.FirstOrDefault(x => Same(x.Username, username) && x.Password == password);
				if (customer == null)
				{
					return null;
				}
				string token = Guid.NewGuid().ToString("N");
				string ct = Encrypt(token, vendorPassword, vendorBlock);
				Sessions[token] = customer;
				TokensByCt[ct] = token;
				return ct;
			}
		}

		//***************************************************************************
		public SSOCustomerRegisterResult SSOCustomerRegister(string vendorUsername, string vendorPassword, string username, string password, string email, string firstname, string lastname)
		{
			lock (Store)
			{
				if (Customers.Any(x => Same(x.Username, username) || Same(x.Email, email)))
				{
					return new SSOCustomerRegisterResult { Result = false };
				}
				Customers.Add(new Customer { Username = username, Password = password, Email = email, FirstName = firstname, LastName = lastname, CustomerId = (++LastCustomerId).ToString() });
				return new SSOCustomerRegisterResult { Result = true };
			}
		}

		public CustomerAuthenticateAndGetCustomerIdResult CustomerAuthenticateAndGetId(string vendorUsername, string vendorPassword, string username, string password)
		{
			Customer customer = Find(x => Same(x.Username, username));
			if (customer == null || customer.Password != password)
			{
				return new CustomerAuthenticateAndGetCustomerIdResult { Result = false };
			}
			return new CustomerAuthenticateAndGetCustomerIdResult { Result = true, CustomerId = customer.CustomerId };
		}

		public SSOCustomerGetResult SSOCustomerGetByUsername(string vendorUsername, string vendorPassword, string username)
		{
			return new SSOCustomerGetResult { UserExists = Find(x => Same(x.Username, username)) != null };
		}

		public SSOCustomerGetResult SSOCustomerGetByEmail(string vendorUsername, string vendorPassword, string email)
		{
			return new SSOCustomerGetResult { UserExists = Find(x => Same(x.Email, email)) != null };
		}

		//***************************************************************************
		public SSOCustomerUpdateResult SSOCustomerUpdatePassword(string vendorUsername, string vendorPassword, string email, string password)
		{
			return UpdatePassword(Find(x => Same(x.Email, email)), password);
		}

		public SSOCustomerUpdateResult SSOCustomerUpdatePasswordByUserName(string vendorUsername, string vendorPassword, string username, string password)
		{
			return UpdatePassword(Find(x => Same(x.Username, username)), password);
		}

		public SSOCustomerUpdateResult SSOCustomerUpdateUserName(string vendorUsername, string vendorPassword, string email, string username)
		{
			lock (Store)
			{
				Customer customer = Find(x => Same(x.Email, email));
				if (customer == null || string.IsNullOrEmpty(username) || Find(x => x != customer && Same(x.Username, username)) != null)
				{
					return new SSOCustomerUpdateResult { Result = false };
				}
				customer.Username = username;
				return new SSOCustomerUpdateResult { Result = true };
			}
		}

		//***************************************************************************
		public VendorSSOCustomerIdentifierSetResult TIMSSCustomerIdentifierSet(string vendorUsername, string vendorPassword, string username, string identifier)
		{
			lock (Store)
			{
				Customer customer = Find(x => Same(x.Username, username));
				if (customer == null)
				{
					return new VendorSSOCustomerIdentifierSetResult();
				}
				customer.Identifier = identifier;
				return new VendorSSOCustomerIdentifierSetResult { CustomerIdentifier = identifier };
			}
		}

		public TIMSSCustomerIdentifierGetResult TIMSSCustomerIdentifierGet(string vendorUsername, string vendorPassword, string customerToken)
		{
			lock (Store)
			{
				Customer customer = SignedIn(customerToken);
				return new TIMSSCustomerIdentifierGetResult { CustomerIdentifier = customer == null ? null : customer.Identifier };
			}
		}

		//***************************************************************************
		public VendorTokenEncryptResult VendorTokenEncrypt(string vendorUsername, string vendorPassword, string vendorBlock, string text)
		{
			return new VendorTokenEncryptResult { VendorToken = Encrypt(text, vendorPassword, vendorBlock) };
		}

		public CustomerTokenDecryptResult CustomerTokenDecrypt(string vendorUsername, string vendorPassword, string vendorBlock, string ct)
		{
			try
			{
				using (Aes aes = Aes.Create())
				{
					aes.Key = Convert.FromHexString(vendorPassword);
					byte[] data = aes.DecryptCbc(Convert.FromHexString(ct), Convert.FromHexString(vendorBlock));
					return new CustomerTokenDecryptResult { CustomerToken = Encoding.ASCII.GetString(data) };
				}
			}
			catch (Exception e) when (e is FormatException || e is CryptographicException || e is ArgumentNullException)
			{
				return new CustomerTokenDecryptResult();
			}
		}

		public SSOCustomerTokenIsValidResult SSOCustomerTokenIsValid(string vendorUsername, string vendorPassword, string customerToken)
		{
			lock (Store)
			{
				return new SSOCustomerTokenIsValidResult { Result = SignedIn(customerToken) != null };
			}
		}

		public SSOCustomerLogoutResult SSOCustomerLogout(string vendorUsername, string vendorPassword, string customerToken)
		{
			lock (Store)
			{
				string token = TokenOf(customerToken);
				return new SSOCustomerLogoutResult { Result = token != null && Sessions.Remove(token) };
			}
		}

		//***************************************************************************
		public bool SSOSendPasswordReset(string vendorUsername, string vendorPassword, string email, string vendorIdentifier, string vendorToken)
		{
			return Find(x => Same(x.Email, email)) != null;
		}

		public bool SSOSendUsernameReset(string vendorUsername, string vendorPassword, string email, string vendorIdentifier, string vendorToken)
		{
			return Find(x => Same(x.Email, email)) != null;
		}

		//***************************************************************************
		private static SSOCustomerUpdateResult UpdatePassword(Customer customer, string password)
		{
			lock (Store)
			{
				if (customer == null || string.IsNullOrEmpty(password))
				{
					return new SSOCustomerUpdateResult { Result = false };
				}
				customer.Password = password;
				return new SSOCustomerUpdateResult { Result = true };
			}
		}

		// A customer token in either form: ct as SignIn gave it, or decrypted
		private static string TokenOf(string customerToken)
		{
			string token;
			return customerToken != null && TokensByCt.TryGetValue(customerToken, out token) ? token : customerToken;
		}

		private static Customer SignedIn(string customerToken)
		{
			string token = TokenOf(customerToken);
			Customer customer;
			return token != null && Sessions.TryGetValue(token, out customer) ? customer : null;
		}

		private static Customer Find(Func<Customer, bool> match)
		{
			lock (Store)
			{
				return Customers.FirstOrDefault(match);
			}
		}

		private static bool Same(string a, string b)
		{
			return a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		// AES-CBC over the ASCII text, key and IV given in hex, the result in lower-case hex
		private static string Encrypt(string text, string password, string block)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = Convert.FromHexString(password);
				return Convert.ToHexStringLower(aes.EncryptCbc(Encoding.ASCII.GetBytes(text), Convert.FromHexString(block)));
			}
		}
	}
}
