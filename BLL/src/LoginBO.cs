
/*
 * Declares LoginBO, a class with only an empty public constructor.
 */
using DAL;
using System.Diagnostics.CodeAnalysis;
using AIT2CouponingData.ScanDAL;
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
