/*
 * Implements IRepositoryService, which requires no members, so the class is empty.
 */
namespace QuateRix.Common.Services
{
    public class RepositoryService : IRepositoryService
    {
    }
}
