// Stand-in for SqlSugar (not served here): entity-to-table mapping from the attributes, and value conversion to/from SQLite.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;

namespace SqlSugar
{
    /// <summary>One mapped property.</summary>
    internal sealed class ColumnMap
    {
        public PropertyInfo Property;
        public string Name;
        public bool IsPrimaryKey, IsIdentity, IsNullable, IsJson, IsOnlyIgnoreInsert, IsOnlyIgnoreUpdate;
        public string[] IndexGroups;

        public Type Type => Property.PropertyType;

        public object ToDb(object entity) => DbValues.ToDb(Property.GetValue(entity), IsJson);

        public void FromDb(object entity, object dbValue) => Property.SetValue(entity, DbValues.FromDb(dbValue, Type, IsJson));
    }

    /// <summary>Table name and columns of an entity type: public read/write properties unless IsIgnore.</summary>
    internal sealed class EntityMap
    {
        private static readonly ConcurrentDictionary<Type, EntityMap> Cache = new ConcurrentDictionary<Type, EntityMap>();

        public Type Type;
        public string TableName;
        public List<ColumnMap> Columns = new List<ColumnMap>();
        public ColumnMap[] Keys;
        public ColumnMap Identity;
        public SugarIndex[] Indexes;

        public static EntityMap Get(Type type) => Cache.GetOrAdd(type, Build);

        private static EntityMap Build(Type type)
        {
            var map = new EntityMap { Type = type };
            var table = type.GetCustomAttribute<SugarTable>(true);
            map.TableName = string.IsNullOrEmpty(table?.TableName) ? type.Name : table.TableName;
            map.Indexes = type.GetCustomAttributes<SugarIndex>(true).ToArray();

            var seen = new HashSet<string>();
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.GetIndexParameters().Length > 0 || p.GetGetMethod() == null || p.GetSetMethod() == null || !seen.Add(p.Name))
                    continue;
                var a = p.GetCustomAttribute<SugarColumn>(true);
                if (a != null && a.IsIgnore)
                    continue;
                var col = new ColumnMap
                {
                    Property = p,
                    Name = string.IsNullOrEmpty(a?.ColumnName) ? p.Name : a.ColumnName,
                    IsPrimaryKey = a?.IsPrimaryKey ?? false,
                    IsIdentity = a?.IsIdentity ?? false,
                    IsNullable = a?.IsNullable ?? false,
                    IsJson = (a?.IsJson ?? false) || !DbValues.IsSimple(p.PropertyType),
                    IsOnlyIgnoreInsert = a?.IsOnlyIgnoreInsert ?? false,
                    IsOnlyIgnoreUpdate = a?.IsOnlyIgnoreUpdate ?? false,
                    IndexGroups = a?.IndexGroupNameList ?? new string[0]
                };
                map.Columns.Add(col);
            }

            // Keys first (as a table definition would list them); otherwise declaration order.
            map.Columns = map.Columns.OrderBy(c => c.IsPrimaryKey ? 0 : 1).ToList();
            map.Keys = map.Columns.Where(c => c.IsPrimaryKey).ToArray();
            map.Identity = map.Columns.FirstOrDefault(c => c.IsIdentity);
            return map;
        }

        public ColumnMap ByColumn(string columnName) =>
            Columns.FirstOrDefault(c => string.Equals(c.Name, columnName, StringComparison.OrdinalIgnoreCase));

        public ColumnMap ByProperty(string propertyName) => Columns.FirstOrDefault(c => c.Property.Name == propertyName);
    }

    /// <summary>
    /// Storage format: string/Guid (lower-case "D")/DateTime (ISO text)/decimal (invariant text) as TEXT, bool/enum/integers as INTEGER,
    /// float/double as REAL, byte[] as BLOB, IsJson (and any non-simple type) as Newtonsoft JSON text. Reading is lenient
    /// (e.g. Guid from a 16-byte BLOB, decimal from REAL) so that files written by other tools can be read too.
    /// </summary>
    internal static class DbValues
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.FFFFFFF";

        public static bool IsSimple(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime)
                   || t == typeof(Guid) || t == typeof(byte[]) || t == typeof(DateTimeOffset) || t == typeof(TimeSpan);
        }

        public static string SqlType(ColumnMap c)
        {
            if (c.IsJson)
                return "TEXT";
            var t = Nullable.GetUnderlyingType(c.Type) ?? c.Type;
            if (t == typeof(byte[]))
                return "BLOB";
            if (t == typeof(double) || t == typeof(float))
                return "REAL";
            if (t.IsEnum || t == typeof(bool) || (t.IsPrimitive && t != typeof(char)))
                return "INTEGER";
            if (t == typeof(string) || t == typeof(Guid) || t == typeof(char))
                return "TEXT COLLATE NOCASE";
            return "TEXT";
        }

        public static object ToDb(object v, bool json)
        {
            if (v == null)
                return DBNull.Value;
            if (json)
                return JsonConvert.SerializeObject(v);
            switch (v)
            {
                case string s: return s;
                case byte[] b: return b;
                case Guid g: return g.ToString("D");
                case DateTime d: return d.ToString(DateFormat, CultureInfo.InvariantCulture);
                case DateTimeOffset o: return o.ToString("O", CultureInfo.InvariantCulture);
                case TimeSpan ts: return ts.ToString("c", CultureInfo.InvariantCulture);
                case decimal m: return m.ToString(CultureInfo.InvariantCulture);
                case bool b: return b ? 1L : 0L;
                case double _:
                case float _: return Convert.ToDouble(v, CultureInfo.InvariantCulture);
                case char ch: return ch.ToString();
                case Enum _: return Convert.ToInt64(v, CultureInfo.InvariantCulture);
                case IConvertible _: return Convert.ToInt64(v, CultureInfo.InvariantCulture);
                default: return v.ToString();
            }
        }

        public static object FromDb(object v, Type target, bool json)
        {
            var t = Nullable.GetUnderlyingType(target) ?? target;
            if (v == null || v is DBNull)
                return target.IsValueType && t == target ? Activator.CreateInstance(target) : null;
            if (json)
            {
                var text = v as string ?? (v is byte[] jb ? Encoding.UTF8.GetString(jb) : Convert.ToString(v, CultureInfo.InvariantCulture));
                return JsonConvert.DeserializeObject(text, target);
            }
            var inv = CultureInfo.InvariantCulture;
            if (t == typeof(string))
                return v is byte[] sb ? Encoding.UTF8.GetString(sb) : Convert.ToString(v, inv);
            if (t == typeof(byte[]))
                return v is string bs ? Encoding.UTF8.GetBytes(bs) : v;
            if (t == typeof(Guid))
                return v is byte[] gb && gb.Length == 16 ? new Guid(gb) : Guid.Parse(Convert.ToString(v, inv));
            if (t == typeof(DateTime))
                return v is string ds ? DateTime.Parse(ds, inv, DateTimeStyles.None) : Convert.ToDateTime(v, inv);
            if (t == typeof(DateTimeOffset))
                return DateTimeOffset.Parse(Convert.ToString(v, inv), inv);
            if (t == typeof(TimeSpan))
                return TimeSpan.Parse(Convert.ToString(v, inv), inv);
            if (t == typeof(decimal))
                return v is string ms ? decimal.Parse(ms, NumberStyles.Float, inv) : Convert.ToDecimal(v, inv);
            if (t == typeof(bool))
            {
                if (v is string bstr)
                    return bstr == "1" || bstr.Equals("true", StringComparison.OrdinalIgnoreCase);
                return Convert.ToInt64(v, inv) != 0;
            }
            if (t.IsEnum)
                return v is string es && !long.TryParse(es, out _) ? Enum.Parse(t, es, true) : Enum.ToObject(t, Convert.ToInt64(v, inv));
            if (t == typeof(char))
                return Convert.ToString(v, inv) is string cs && cs.Length > 0 ? cs[0] : default(char);
            return Convert.ChangeType(v, t, inv);
        }
    }
}
