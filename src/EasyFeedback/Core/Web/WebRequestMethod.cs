/*
 * Picks one of three HTTP verbs, GET, POST or PUT, for a web request.
 */
namespace EasyFeedback.Core.Web
{
    public enum WebRequestMethod
    {
        GET,
        POST,
        PUT,
    }
}
