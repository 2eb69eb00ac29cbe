/*
 * Plain data classes that form a nested message payload: a DiscordHook holds a sender name, avatar
 * link, text and a list of Embed objects, and each Embed may carry a title, description,
 * thumbnail, image and footer.
 */
using System.Collections.Generic;

namespace PRIRETRO
{
    public class DiscordHook
    {
        public string username { get; set; }

        public string avatar_url { get; set; }

        public string content { get; set; }

        /// <summary>
        /// Stays null unless a caller assigns it, because nothing here creates the list.
        /// </summary>
        public List<Embed> embeds { get; set; }
    }

    public class Embed
    {
        public string title { get; set; }

        public string description { get; set; }

        public Thumbnail thumbnail { get; set; }

        public DiscordImage image { get; set; }

        public Footer footer { get; set; }
    }

    public class Thumbnail
    {
        public string url { get; set; }
    }

    public class Footer
    {
        public string text { get; set; }

        public string icon_url { get; set; }
    }

    public class DiscordImage
    {
        public string url { get; set; }
    }
}
