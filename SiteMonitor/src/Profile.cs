/*
 * Keeps one visitor's dashboard chart choices as an XML file. A caller first gets a name from
 * ProfileName, turns it into a file path with ProfilePath, then reads it with Load or writes it
 * with Save. Load and Save share one static XmlSerializer built for Profile.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;
using System.Xml.Serialization;

namespace SiteMonitor
{
    /// <summary>
    /// The dashboard's chart choices of one user, kept in App_Data/Profiles/&lt;name&gt;.xml.
    /// </summary>
    public class Profile
    {
        public string ResponseChart1;
        public string ResponseChart2;
        public string ResponseChart3;
        public string ResponseChart4;

        const string cookieName = "SMProfile";
        static readonly XmlSerializer serializer = new XmlSerializer(typeof(Profile));

        /// <summary>
        /// The signed-in user's name; otherwise the visitor's id from a cookie, given out on the
        /// first visit.
        /// </summary>
        public static string ProfileName(IPrincipal user, HttpRequest request, HttpResponse response)
        {
            // The u_ and a_ prefixes keep a signed-in name and a cookie id apart, so one never
            // opens the other's file.
            if (user != null && user.Identity.IsAuthenticated) return "u_" + user.Identity.Name;
            HttpCookie c = request.Cookies[cookieName];
            if (c != null && !string.IsNullOrWhiteSpace(c.Value)) return "a_" + c.Value;
            string id = Guid.NewGuid().ToString("N");
            // The new id goes out in a cookie that lasts one year, so later requests take the
            // cookie branch above.
            response.Cookies.Add(new HttpCookie(cookieName, id) { Expires = DateTime.Now.AddYears(1), HttpOnly = true });
            return "a_" + id;
        }

        public static string ProfilePath(string name)
        {
            // Each character not allowed in a file name becomes '_', so a name such as
            // u_DOMAIN\bob gives u_DOMAIN_bob.xml.
            foreach (char ch in Path.GetInvalidFileNameChars()) name = name.Replace(ch, '_');
            return Path.Combine(HostingEnvironment.MapPath("~/App_Data/Profiles"), name + ".xml");
        }

        /// <summary>
        /// An empty profile when none is saved.
        /// </summary>
        public static Profile Load(string path)
        {
            if (!File.Exists(path)) return new Profile();
            using (FileStream fs = File.OpenRead(path))
                return (Profile)serializer.Deserialize(fs);
        }

        public static void Save(string path, Profile profile)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream fs = File.Create(path))
                serializer.Serialize(fs, profile);
        }
    }
}
