// Stand-in for CefSharp's IBrowser (not served by any package registry): only the members VeldaRel uses.
namespace CefSharp
{
    public interface IBrowser
    {
        IBrowserHost GetHost();
    }
}
