/*
 * Maps input to output; the second overload takes a creator for the output object.
 */
using System;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface IMapper<TInput, TOutput>
    {
        TOutput MapFrom(TInput input);

        TOutput MapFrom(TInput input, Func<TOutput> creator);
    }
}
