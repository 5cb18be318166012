// Stand-in for the enterprise server's client library: sign-in is not rebuilt, the access token is
// sent as it is as a bearer token, and the stand-in server accepts any token that is not blank.
namespace AI.Enterprise.Security.Jwt
{
    /// <summary>
    /// Reader of the server's JSON web tokens; the stand-in server issues none.
    /// </summary>
    public interface ITokenReader
    {
    }

    public class TokenReader : ITokenReader
    {
    }
}

namespace AI.Enterprise.API.Client.Authorization
{
    using AI.Enterprise.Security.Jwt;

    public interface ITokenProvider
    {
        string AccessToken { get; }
    }

    public class TokenProviderByAccessToken : ITokenProvider
    {
        private TokenProviderByAccessToken(string accessToken)
        {
            AccessToken = accessToken;
        }

        public string AccessToken { get; }

        /// <summary>
        /// The reader, server address and refresh flag are kept in the signature only: the
        /// stand-in server takes the access token itself on every call.
        /// </summary>
        public static ITokenProvider Create(ITokenReader tokenReader, string uri, string accessToken, bool refreshOnExpiry)
        {
            return new TokenProviderByAccessToken(accessToken);
        }
    }
}
