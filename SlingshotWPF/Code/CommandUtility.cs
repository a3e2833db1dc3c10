using System.Configuration;

namespace SlingshotWPF.Code
{
    /// <summary>
    /// Where the Slingshot web API is: the BaseURLString setting of the client's App.config, without a trailing slash.
    /// </summary>
    public static class CommandUtility
    {
        public static string BaseURLString
        {
            // Trimmed so that callers can append paths that start with a slash.
            get { return ConfigurationManager.AppSettings["BaseURLString"].TrimEnd('/'); }
        }
    }
}
