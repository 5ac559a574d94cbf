/*
 * Declares six login states: an initial one, an in-progress one, a success and three failures.
 */
namespace FenmeVex.ViewModel
{
    public enum ELoginState
    {
        E_LOGIN_INIT,
        E_LOGIN_LOGING,
        E_LOGIN_SUCCUSS,
        E_LOGIN_FAIL_USER_PASSWORD,
        E_LOGIN_FAIL_NOT_ENTERPRISE,
        E_LOGIN_FAIL_UNKNOWN
    }
}
