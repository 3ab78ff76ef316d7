namespace WhatsApp.Helper
{
    public static class Util
    {
        /// <summary>
        /// The user part of a jid, e.g. 12345@s.whatsapp.net gives 12345.
        /// </summary>
        public static string SendId2Name(string jid)
        {
            if (jid == null || jid.IndexOf('@') < 0)
            {
                return jid;
            }
            return jid.Substring(0, jid.IndexOf('@'));
        }
    }

    /// <summary>
    /// File and folder names of device paths ("/") and local paths ("\").
    /// </summary>
    public static class PathStringExtensions
    {
        public static string TSGetFileName(this string path)
        {
            return path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        }

        public static string TSGetDirectoryName(this string path)
        {
            int index = path.LastIndexOfAny(new[] { '/', '\\' });
            return index < 0 ? string.Empty : path.Substring(0, index);
        }
    }
}
