/*
 * Declares a contract that exposes a request body as bytes and reports whether one exists.
 */
namespace VellaLix.Utils.http
{
    interface Request
    {
        byte[] getData();
        bool hasData();
    }
}
