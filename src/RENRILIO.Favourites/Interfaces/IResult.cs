/*
 * Generic contract exposing an Alert alongside a typed Result, both read-only.
 */
using UMKBCoreAPI.Models.Api.Responses;

namespace RENRILIO.Favourites.Interfaces
{
    public interface IResult<TResult>
    {
        Alert Alert { get; }
        TResult Result { get; }
    }
}
