using System.Linq.Dynamic;

using DAL;
using System.Diagnostics.CodeAnalysis;
using BLL.LDAP;
using BLL.Connection;
using BLL.AzureDAT;
using AIT2CouponingData.ScanDAL;
using AIT2_Schnittstelle_AnyFLDT;
using System.Data.EntityClient;
using System.Data.Objects;

namespace BLL
{
	public class LoginBO
	{
		public LoginBO()
		{
		}
	}
}
