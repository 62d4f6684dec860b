/*
 * Exception with a message and an Accounts list, which stays null until a caller sets it.
 */
namespace evdaro.RaceResult.WebServer.Event;

public class AccountIsLinkedException : Exception
{
    private List<AccountModel> accounts;
    public List<AccountModel> Accounts { get => accounts; set => accounts = value; }

    public AccountIsLinkedException(string message) : base(message)
    {
    }
}
