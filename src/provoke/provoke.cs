/*
 * Posts a ping action to the central server through satinPost, carrying this site's name and the
 * given process name, with log handed to the post.
 */
using System.Collections;

namespace provoke
{
    public class provoke
    {
        /// <summary>
        /// Tells the central server that this site's process is alive.
        /// </summary>
        public static void ping(string process, Library.satinPost.WriteLogDelegate log)
        {
            Hashtable site = new Hashtable();
            // When the site settings cannot be read, the name falls back to "unknown".
            if (!webServices.g.getSiteData(site))
                site.Add("site name", "unknown");
            Library.satinPost s = new Library.satinPost();
            s.add("action", "ping");
            s.add("sitename", (string)site["site name"]);
            s.add("process", process);
            s.post(log);
        }
    }
}
