/*
 * Maps a tenant data entity to an output of any type.
 */
namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface IEntityInputMapper<TInput,TOutput> where TInput : ITenantDataEntity
    {
        TOutput MapFrom(TInput input);
    }
}
