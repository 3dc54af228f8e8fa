// Stands in for the accounting program's SDO workspace interface, which ISdoConnection wraps; nothing calls a member of it.
namespace Sage.Accounts.SdoInterfaces
{
    public interface ISDOWorkspace
    {
    }
}
