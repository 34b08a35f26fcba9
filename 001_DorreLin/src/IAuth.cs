/*
 * Platform contract for saving, reading and deleting a stored user name and password.
 */
namespace DorreLin
{
    public interface IAuth
    {
        void SaveCredentials(string userName, string password);
        string GetCredentialsUserName();
        string GetCredentialsPassword();
        void DeleteCredentials();
    }
}
