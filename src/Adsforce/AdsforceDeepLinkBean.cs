/*
 * Immutable pair of a deep-link target URI and its link arguments, set once in the constructor and
 * read through two getters; it is the argument type of the deep-link callback.
 */
namespace Adsforce {
    /**
     * Assemble a bean object.
     */
    public class AdsforceDeepLinkBean
    {
        private string targetUri;
        private string linkArgs;

        public AdsforceDeepLinkBean(string uri, string link)
        {
            targetUri = uri;
            linkArgs = link;
        }

        public string getTargetUri()
        {
            return targetUri;
        }

        public string getLinkArgs()
        {
            return linkArgs;
        }
    }
}
