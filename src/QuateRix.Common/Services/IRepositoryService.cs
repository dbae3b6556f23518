/*
 * A service interface with no members, implemented by RepositoryService.
 */
namespace QuateRix.Common.Services
{
    public interface IRepositoryService
    {
    }
}
