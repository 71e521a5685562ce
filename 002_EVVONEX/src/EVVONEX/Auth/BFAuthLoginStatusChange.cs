/*
 * The three outcomes of a login status change: succeeded, failed, or logged out.
 */
namespace EVVONEX.Auth
{
    public enum BFAuthLoginStatusChange
    {
        Succeeded,
        Failed,
        Logout
    }
}
