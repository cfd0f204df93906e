// Stand-in for the UMKB core server: IUmkbAsync, and MemoryUmkb, a core that keeps its nodes in memory.
using UMKBCoreAPI.Interfaces.Controllers;
using UMKBCoreAPI.Models.Api.Requests;
using UMKBCoreAPI.Models.Api.Requests.Shared;
using UMKBCoreAPI.Models.Api.Responses;
using UMKBCoreAPI.Models.Api.Responses.Shared;
using UMKBCoreAPI.Models.Api.Responses.Umkb;

namespace UMKBCoreAPI.Interfaces.Controllers
{
    public interface IUmkbAsync
    {
        Task<Response<ResponseModeling>> Modeling(RequestModeling request);
    }
}

namespace UMKBCoreAPI
{
    /// <summary>A link from a node to the node To (a composite id), of relation lib Lib and type Type</summary>
    public record Link(ushort Lib, string Type, ulong To);

    public class Node
    {
        public ushort Lib { get; init; }

        public uint Id { get; init; }

        public string Level { get; init; }

        public string Code { get; init; }

        public Dictionary<string, List<string>> Fields { get; } = new();

        public List<Link> Links { get; } = new();

        public override string ToString()
        {
            var fields = string.Join("; ", Fields.Select(f => $"{f.Key}={string.Join(",", f.Value)}"));
            var links = string.Join("; ", Links.Select(l => $"{l.Lib}/{l.Type}->{l.To}"));
            return $"{MemoryUmkb.Composite(Id, Lib)} level {Level} code {Code} | {fields} | links {links}";
        }
    }

    /// <summary>Stand-in for the UMKB core server: it keeps its nodes in memory</summary>
    public class MemoryUmkb : IUmkbAsync
    {
        private readonly Dictionary<ulong, Node> nodes = new();

        /// <summary>The nodes held, by composite id (id * 10000 + lib)</summary>
        public IReadOnlyDictionary<ulong, Node> Nodes => nodes;

        public static ulong Composite(uint id, ushort lib) => id * 10000UL + lib;

        private Node Existing(string id, ushort lib)
        {
            return uint.TryParse(id, out var q) ? nodes.GetValueOrDefault(Composite(q, lib)) : null;
        }

        public Task<Response<ResponseModeling>> Modeling(RequestModeling request)
        {
            var created = new Dictionary<FieldsUMKB, Node>();
            var changes = new List<Action>();
            var errors = new List<string>();
            int values = 0, links = 0;

            foreach (var entry in request.Modeling.Where(e => e.Level != null))
            {
                var id = nodes.Values.Count(n => n.Lib == entry.Lib) + created.Keys.Count(e => e.Lib == entry.Lib) + 1;
                created[entry] = new Node { Lib = entry.Lib, Id = (uint)id, Level = entry.Level, Code = entry.Code };
            }

            for (var i = 0; i < request.Modeling.Count; i++)
            {
                var entry = request.Modeling[i];
                if (entry.Level != null)
                {
                    continue;
                }
                if (entry.Model == "bel")
                {
                    var from = entry.Node == null ? null : created.GetValueOrDefault(entry.Node);
                    var to = entry.To != null ? created.GetValueOrDefault(entry.To) : Existing(entry.MasterId, entry.ToLib);
                    if (from == null || to == null)
                    {
                        errors.Add($"entry {i}: no node {entry.MasterId} of lib {entry.ToLib} to link");
                        continue;
                    }
                    if (entry.Inverse)
                    {
                        (from, to) = (to, from);
                    }
                    changes.Add(() => from.Links.Add(new Link(entry.Lib, entry.Field, Composite(to.Id, to.Lib))));
                    links++;
                }
                else
                {
                    var node = entry.Node != null ? created.GetValueOrDefault(entry.Node) : Existing(entry.MasterId, entry.Lib);
                    if (node == null)
                    {
                        errors.Add($"entry {i}: no node {entry.MasterId} of lib {entry.Lib} for {entry.Field}");
                        continue;
                    }
                    changes.Add(() =>
                    {
                        if (entry.Mode != 2 || !node.Fields.ContainsKey(entry.Field))
                        {
                            node.Fields[entry.Field] = new List<string>();
                        }
                        node.Fields[entry.Field].Add(entry.Value);
                    });
                    values++;
                }
            }

            var alert = new Alert();
            var result = new ResponseModeling { Logs = new List<Log>(), TotalError = errors.Count };
            if (errors.Count > 0)
            {
                alert.BadRequest(string.Join("; ", errors), true);
                result.Coment = alert.Message;
            }
            else
            {
                foreach (var node in created.Values)
                {
                    nodes.Add(Composite(node.Id, node.Lib), node);
                    result.Logs.Add(new Log { Lib = node.Lib, Id = node.Id });
                }
                changes.ForEach(change => change());
                alert.Ok();
                result.Coment = $"stored {created.Count} nodes, {values} values, {links} links";
            }
            return Task.FromResult(new Response<ResponseModeling> { Alert = alert, Result = result });
        }
    }
}
