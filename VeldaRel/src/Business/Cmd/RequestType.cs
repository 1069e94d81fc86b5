/*
 * The request verb to use; Post is 0, so an unset value means Post.
 */
namespace VeldaRel.Business.Cmd
{
    public enum RequestType
    {
        Post,
        Get
    }
}
