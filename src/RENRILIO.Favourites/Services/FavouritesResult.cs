#region "Using statements"

using RENRILIO.Favourites.Interfaces;
using UMKBCoreAPI.Models.Api.Responses;

#endregion

#nullable enable

namespace RENRILIO.Favourites.Services
{
    /// <summary>
    /// <para>
    /// The contained result of the API requests
    /// </para>
    /// </summary>
    /// <typeparam name="TResult">
    /// <para>
    /// The specific type of the result that's returned
    /// </para>
    /// </typeparam>
    public class FavouritesResult<TResult> : IResult<TResult>
            where TResult : class
    {
        /// <summary>
        /// <para>
        /// Possible alert that may have occured
        /// </para>
        /// </summary>
        public Alert? Alert { get; set; }

        /// <summary>
        /// <para>
        /// The resulting value
        /// </para>
        /// </summary>
        public TResult? Result { get; set; }
    }
}
