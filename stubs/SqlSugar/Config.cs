// Stand-in for SqlSugar (not served here): configuration, enums and the mapping attributes SugarTable/SugarColumn/SugarIndex.
using System;

namespace SqlSugar
{
    /// <summary>Database kinds named by the callers. Both are kept in SQLite files (see SqlSugarScope).</summary>
    public enum DbType
    {
        SqlServer,
        Sqlite
    }

    public enum InitKeyType
    {
        Attribute
    }

    public enum LanguageType
    {
        English
    }

    public enum OrderByType
    {
        Asc,
        Desc
    }

    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }
        public DbType DbType { get; set; }
        public bool IsAutoCloseConnection { get; set; }
        public LanguageType LanguageType { get; set; }
        public InitKeyType InitKeyType { get; set; }
    }

    /// <summary>Table name of an entity class (default: the class name).</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class SugarTable : Attribute
    {
        public SugarTable(string tableName)
        {
            TableName = tableName;
        }

        public SugarTable(string tableName, string tableDescription)
        {
            TableName = tableName;
            TableDescription = tableDescription;
        }

        public string TableName { get; set; }
        public string TableDescription { get; set; }

        /// <summary>CodeFirst never drops tables or columns here, so this only records the wish.</summary>
        public bool IsDisabledDelete { get; set; }
    }

    /// <summary>Column options. The class is named SugarColumn (no Attribute suffix): callers look it up by that name.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class SugarColumn : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsNullable { get; set; }
        public bool IsIgnore { get; set; }
        public int Length { get; set; }
        public bool IsJson { get; set; }
        public bool IsArray { get; set; }
        public string ColumnName { get; set; }
        public string[] IndexGroupNameList { get; set; }
        public bool IsOnlyIgnoreInsert { get; set; }
        public bool IsOnlyIgnoreUpdate { get; set; }
    }

    /// <summary>Index created by CodeFirst.InitTables; "{table}" in the name stands for the table name.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class SugarIndex : Attribute
    {
        public SugarIndex(string indexName, string fieldName, OrderByType sortType)
            : this(indexName, fieldName, sortType, false)
        {
        }

        public SugarIndex(string indexName, string fieldName, OrderByType sortType, bool isUnique)
        {
            IndexName = indexName;
            FieldName = fieldName;
            SortType = sortType;
            IsUnique = isUnique;
        }

        public string IndexName { get; }
        public string FieldName { get; }
        public OrderByType SortType { get; }
        public bool IsUnique { get; }
    }
}
