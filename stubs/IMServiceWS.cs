// Stand-in for the IMS web service (the sign-in service's customer directory) and its proxy, in-process;
// not the real service. Roles are granted in the back office: here tests and the example fill CustomerRoles.
using System.Collections.Concurrent;
using System.Linq;

namespace PersonifyConnector.IMServiceWS
{
	public class IMSCustomerRole
	{
		public string Value { get; set; }
	}

	public class IMSCustomerRoleGetResult
	{
		public IMSCustomerRole[] CustomerRoles { get; set; }
	}

	public class IMService
	{
		// TIMSS customer id ("master|sub") to the names of its roles
		public static readonly ConcurrentDictionary<string, string[]> CustomerRoles = new ConcurrentDictionary<string, string[]>();

		public string Url { get; set; }

		public IMSCustomerRoleGetResult IMSCustomerRoleGetByTimssCustomerId(string vendorUsername, string vendorPassword, string timssCustomerId)
		{
			string[] roles;
			if (!CustomerRoles.TryGetValue(timssCustomerId, out roles))
			{
				roles = new string[0];
			}
			return new IMSCustomerRoleGetResult { CustomerRoles = roles.Select(x => new IMSCustomerRole { Value = x }).ToArray() };
		}
	}
}
