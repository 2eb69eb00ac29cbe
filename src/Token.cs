// ReSharper disable InconsistentNaming

namespace PRIRETRO
{
	/// <summary>
	/// Newtonsoft.Json fills it from the token endpoint's reply in Patreon.GetTokenAsync; the
	/// snake_case names match the JSON keys, so no attributes are needed.
	/// </summary>
	public class Token
	{
		public string access_token { get; set; }
		/// <summary>
		/// Lifetime of access_token in seconds, as OAuth token replies give it.
		/// </summary>
		public int expires_in { get; set; }
		public string token_type { get; set; }
		public string scope { get; set; }
		public string refresh_token { get; set; }
		public string version { get; set; }

		public override string ToString()
		{
			return $"access_token: {access_token}\n" +
			       $"expires_in: {expires_in}\n" +
			       $"token_type: {token_type}\n" +
			       $"scope: {scope}\n" +
			       $"refresh_token: {refresh_token}\n" +
			       $"version: {version}";
		}
	}
}
