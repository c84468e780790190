/*
 * Exposes one AutoMapper IMapper for converting between model types.
 */
using AutoMapper;

namespace Nfield.Capi.Client.Core.Mappers
{
    public interface IModelMapperProvider
    {
        IMapper Mapper { get; }
    }
}
