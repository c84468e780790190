/*
 * Holder for a domain name and user name read straight from the master database file.
 */
namespace Nfield.Capi.Client.Core.DataAccess
{
	public class RawUser
	{
		public string DomainName
		{
			get;
			set;
		}

		public string UserName
		{
			get;
			set;
		}
	}
}
