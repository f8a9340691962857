/*
 * Stored setting row: a Key with a Value, plus display order, short and long texts, a type name,
 * options, and a group with its tab order.
 */
using Newtonsoft.Json;
using SqlSugar;
using System;
using System.ComponentModel.DataAnnotations;

namespace SolmeRo.CommonBL.Data.Types
{
    public class Settings : Base
    {
        public string Key { get; set; }

        [SugarColumn(IsNullable = true, Length = 8192)]
        public string Value { get; set; }

        [SugarColumn(IsNullable = true)]
        public int Order { get; set; }

        [SugarColumn(IsNullable = true)]
        public string ShortText { get; set; }

        [SugarColumn(IsNullable = true, Length = 8192)]
        public string LongText { get; set; }

        [SugarColumn(IsNullable = true)] 
        public string Type { get; set; }

        [SugarColumn(IsNullable = true)]
        public string Options { get; set; }

        [SugarColumn(IsNullable = true)]
        public string Group { get; set; }

        [SugarColumn(IsNullable = true)]
        public int GroupTabOrder { get; set; }

        /// <summary>
        /// A parameterless constructor is required by the new() constraint on IGenericAccess and
        /// the storage access methods.
        /// </summary>
        public Settings()
        {
            
        }

        /// <summary>
        /// The defaults give a plain text setting in group Standard with tab order 0 and empty
        /// options.
        /// </summary>
        public Settings(string key, string value, int order, string shortText, string longText, string type = "text", string group = "Standard", int groupTabOrder = 0, string options = "")
        {
            Key = key;
            Value = value;
            Order = order;
            ShortText = shortText;
            LongText = longText;
            Type = type;
            Options = options;
            Group = group;
            GroupTabOrder = groupTabOrder;
        }
    }
}
