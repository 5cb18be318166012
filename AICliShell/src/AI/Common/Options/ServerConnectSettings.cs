namespace AI.Common.Options
{
    /// <summary>
    /// Connection to the enterprise server, bound from the "ServerConnectSettings" section.
    /// </summary>
    public class ServerConnectSettings
    {
        public string EnterpriseApiUri { get; set; }

        public string AccessToken { get; set; }
    }
}
