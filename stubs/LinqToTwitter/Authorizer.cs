// Stand-in for LinqToTwitter's authorizer and credential store; the Twitter API it signed in to
// is not reached from these machines. The credentials are kept as given and nothing checks them.
namespace LinqToTwitter
{
    public class InMemoryCredentialStore
    {
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        public string OAuthToken { get; set; }
        public string OAuthTokenSecret { get; set; }
    }

    public class SingleUserAuthorizer
    {
        public InMemoryCredentialStore CredentialStore { get; set; }
    }
}
