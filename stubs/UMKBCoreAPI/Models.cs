// Stand-in for the UMKB core API package (UMKBCoreAPI): the request and response models that RENRILIO.Favourites calls.

namespace UMKBCoreAPI.Models.Api.Responses
{
    public class Alert
    {
        public string Code { get; set; }

        public string Message { get; set; }

        public void Ok()
        {
            Code = "200";
        }

        public void BadRequest(string message, bool visible)
        {
            Code = "400";
            Message = message;
        }

        public void InternalError()
        {
            Code = "500";
        }

        public void InternalError(string message)
        {
            Code = "500";
            Message = message;
        }
    }

    /// <summary>The answer of the core: its alert and its result</summary>
    public class Response<TResult>
    {
        public Alert Alert { get; set; }

        public TResult Result { get; set; }
    }
}

namespace UMKBCoreAPI.Models.Api.Responses.Umkb
{
    public class ResponseModeling
    {
        /// <summary>The nodes created, in request order</summary>
        public List<Shared.Log> Logs { get; set; }

        public int TotalError { get; set; }

        public string Coment { get; set; }
    }
}

namespace UMKBCoreAPI.Models.Api.Responses.Shared
{
    public class Log
    {
        public ushort Lib { get; set; }

        public uint Id { get; set; }
    }
}

namespace UMKBCoreAPI.Models.Api.Requests
{
    public class RequestModeling
    {
        public int Mode { get; set; }

        public bool Cache { get; set; }

        public List<Shared.FieldsUMKB> Modeling { get; set; }

        public int User { get; set; }

        public string Action { get; set; }
    }
}

namespace UMKBCoreAPI.Models.Api.Requests.Shared
{
    /// <summary>One entry of a modeling request: a node (Level set), a link (Model "bel") or a value</summary>
    public class FieldsUMKB
    {
        public ushort Lib { get; set; }

        public string Level { get; set; }

        public string Code { get; set; }

        public string CsvId { get; set; }

        public string Model { get; set; }

        public string Field { get; set; }

        public string Value { get; set; }

        public string Action { get; set; }

        public int Mode { get; set; }

        public string MasterId { get; set; }

        /// <summary>The node entry of the request that this value or link belongs to</summary>
        internal FieldsUMKB Node { get; set; }

        /// <summary>The node entry of the request that this link points at</summary>
        internal FieldsUMKB To { get; set; }

        /// <summary>The lib of the existing node (MasterId) that this link points at</summary>
        internal ushort ToLib { get; set; }

        /// <summary>The link runs from the pointed node to this one</summary>
        internal bool Inverse { get; set; }
    }
}
