/*
 * Holds a reply status and a payload kept as raw text, so callers must deserialize data in a
 * second step.
 */
namespace VellaLix.Service.Types
{
    public class SignResponse
    {
        public string status;
        public string data;	//Json format
    }
}
