// Stand-in for the maker's licence-key validator, which can't be had: it refuses every key
// (returns false) and leaves the licence date as it is.
namespace CalvoTia.SSL
{
	internal class Ssl
	{
		internal static bool SslLicValid(string key, ref int LicenseYYMM)
		{
			return(false);
		}
	}
}
