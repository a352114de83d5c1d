// Stand-in for the external equipment framework (Aitex.Core.Account): plain; the account service is not hosted here.
namespace Aitex.Core.Account
{
    public class AccountService
    {
    }
}
