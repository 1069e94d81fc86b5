/*
 * Request kinds: Post is 0 and therefore the default; Get is 1.
 */
namespace VeldaRel.Business
{
    public enum RequestType
    {
        Post, Get
    }
}
