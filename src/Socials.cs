/*
 * Static strings for outside community pages. The last property returns the same value as the
 * first.
 */
namespace PRIRETRO
{
	public class Socials
	{
		public static string PatreonLink     = "https://www.patreon.com/Ralrevan";
		public static string DiscordLink     = "https://discord.gg/exampleinvite";
		public static string ItchIOLink      = "https://ralrevan.itch.io/priretro";
		public static string SubscribeStarLink => PatreonLink;
	}
}
