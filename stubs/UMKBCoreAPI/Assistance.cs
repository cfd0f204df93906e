// Stand-in for the UMKB core API package (UMKBCoreAPI): its id converter and the builders of modeling entries.
using UMKBCoreAPI.Models.Api.Requests.Shared;

namespace UMKBCoreAPI.Assistance
{
    public static class IdConverter
    {
        /// <summary>Splits a composite id (id * 10000 + lib)</summary>
        public static (uint id, ushort lib) ParseUlongId(ulong id)
        {
            return ((uint)(id / 10000), (ushort)(id % 10000));
        }

        public static (uint id, ushort lib) ParseUlongId(string id)
        {
            return ulong.TryParse(id, out var q) ? ParseUlongId(q) : (0, 0);
        }
    }

    public static class ModelingHelper
    {
        /// <summary>A value of a node entry of the request</summary>
        private static FieldsUMKB Value(FieldsUMKB node, string model, string field, string value, ushort lib)
        {
            return new FieldsUMKB { Lib = lib, Model = model, Field = field, Value = value, Action = "add", Node = node };
        }

        /// <summary>A value of an existing node</summary>
        private static FieldsUMKB Value(string model, string field, string value, ushort lib, string id, string action, int mode)
        {
            return new FieldsUMKB { Lib = lib, Model = model, Field = field, Value = value, Action = action, Mode = mode, MasterId = id };
        }

        /// <summary>A link of a node entry of the request</summary>
        private static FieldsUMKB Link(FieldsUMKB node, ushort relationLib, string type, ref int number)
        {
            return new FieldsUMKB { Lib = relationLib, Model = "bel", Field = type, Action = "add", CsvId = (number++).ToString(), Node = node };
        }

        public static FieldsUMKB CrChildName(this FieldsUMKB node, string name, string field, string lang)
        {
            return Value(node, "name", field, name, node.Lib);
        }

        public static FieldsUMKB CrChildDate(this FieldsUMKB node, DateTime date, string field)
        {
            return Value(node, "date", field, date.ToString("yyyy-MM-dd HH:mm:ss"), node.Lib);
        }

        public static FieldsUMKB AddNewVarcharTo(this FieldsUMKB node, string value, string lang, string field, ushort lib)
        {
            return Value(node, "varchar", field, value, lib);
        }

        /// <summary>A link from this node entry to the existing node id of lib</summary>
        public static FieldsUMKB BelAdd(this FieldsUMKB node, uint id, string code, ushort lib, ushort relationLib, int type, ref int number)
        {
            var link = Link(node, relationLib, type.ToString(), ref number);
            link.MasterId = id.ToString();
            link.ToLib = lib;
            return link;
        }

        /// <summary>A link from the existing node id of lib to this node entry</summary>
        public static FieldsUMKB BelAddInverse(this FieldsUMKB node, uint id, string code, ushort lib, ushort relationLib, int type, ref int number)
        {
            var link = node.BelAdd(id, code, lib, relationLib, type, ref number);
            link.Inverse = true;
            return link;
        }

        /// <summary>A link from this node entry to another node entry of the request</summary>
        public static FieldsUMKB BelCreateBetween(this FieldsUMKB node, FieldsUMKB to, string type, ushort relationLib, ref int number)
        {
            var link = Link(node, relationLib, type, ref number);
            link.To = to;
            return link;
        }

        public static FieldsUMKB CrNewNamesStrong(ushort lib, string id, string name, string field, string lang, string action, int mode)
        {
            return Value("name", field, name, lib, id, action, mode);
        }

        public static FieldsUMKB CrNewVarcharStrong(string value, string lang, string field, ushort lib, string id)
        {
            return Value("varchar", field, value, lib, id, "add", 0);
        }

        public static FieldsUMKB DateCreateStrong(string date, string field, ushort lib, string id, string action, int mode)
        {
            return Value("date", field, date, lib, id, action, mode);
        }
    }
}
