/*
 * Common base for stored entities, with a lazily created GUID primary key, a creation timestamp
 * and two reflection helpers. CopyProperties copies values from another instance into this one.
 * CheckProperties compares this instance with another property by property, with tolerant rules
 * for byte arrays, timestamps and decimals. Both helpers look only at properties declared directly
 * on the other object's runtime type. Inherited ones such as ID and Created are therefore skipped
 * when that type is a subclass.
 */
using SolmeRo.CommonBL.Data.Types;
using System.Reflection;

namespace SolmeRo.CommonBL.Data.Types
{
    public class Base : IBase
    {
        public Base()
        {
            this.Created = DateTime.Now;
        }

        public void CopyProperties(Base original)
        {
            Type type = this.GetType();
            var typeInfo = type.GetTypeInfo();
            Type typeOfOriginal = original.GetType();
            var propertiesOfOriginal = typeOfOriginal.GetTypeInfo().DeclaredProperties;

            // When the type names differ, setters are looked up on this object's direct base type
            // if that base has the original's name. Example: this is a subclass of Settings and
            // original is a Settings, so Settings' setters are used. Otherwise setters are
            // searched on this type, and a property with no match throws inside First and is
            // skipped.
            if (typeOfOriginal.Name != type.Name)
            {
                var baseType = typeInfo.BaseType;
                if (baseType.Name == typeOfOriginal.Name)
                {
                    type = baseType;
                }
            }

            foreach (var prop in propertiesOfOriginal)
            {
                try
                {
                    var getter = prop.GetMethod;
                    var setter = type.GetTypeInfo().DeclaredProperties.First(info => info.Name == prop.Name).SetMethod;
                    // Read-only properties have no SetMethod and are skipped by the null check;
                    // any exception from lookup or invoke skips only that property.
                    setter?.Invoke(this, new object[]{ getter.Invoke(original, null) });
                }
                catch (Exception)
                {
                    //ignore
                }
            }
        }

        private Guid _guidID;

        [global::SqlSugar.SugarColumn(IsPrimaryKey = true)]
        public Guid ID
        {
            get
            {
                // Reading ID while the GUID is empty assigns a new one, so assigning Guid.Empty
                // and then reading ID yields a fresh value, not an empty one.
                if (this._guidID == Guid.Empty)
                {
                    this._guidID = Guid.NewGuid();
                }
                return this._guidID;
            }
            set
            {
                this._guidID = value;
            }
        }

        public DateTime Created { get; set; }


        public bool CheckProperties(IBase original)
        {
            // Comparers chosen by the runtime type of this object's value; types without an entry
            // fall back to Equals.
            Dictionary<Type, Func<object, object, bool>> funcDict = new Dictionary<Type, Func<object, object, bool>>
            {
                { typeof(byte[]), (a, b) =>
                    {
                        if (((byte[]) a).Length != ((byte[]) b).Length)
                        {
                            return false;
                        }

                        for (int i = 0; i < ((byte[]) a).Length; i++)
                        {
                            if (((byte[]) a)[i] != ((byte[]) b)[i])
                            {
                                return false;
                            }
                        }

                        return true;
                    }
                },
                { typeof(DateTime), (a, b) =>
                    {
                        DateTime da = (DateTime) a;
                        DateTime db = (DateTime) b;
                        // Compares to the whole second, ignoring milliseconds. Example:
                        // 10:15:30.100 and 10:15:30.900 on the same day match.
                        if (da.Date != db.Date || da.Hour != db.Hour || da.Minute != db.Minute || da.Second != db.Second)
                        {
                            return false;
                        }

                        return true;
                    }
                },
                { typeof(decimal), (a, b) =>
                    {
                        decimal da = (decimal) a;
                        decimal db = (decimal) b;
                        // The tolerance of 0.0001 is inclusive: 1.2345 and 1.2346 differ by
                        // exactly 0.0001 and still match, while 1.2345 and 1.23461 do not.
                        if (Math.Abs(da - db) > 0.0001m)
                        {
                            return false;
                        }

                        return true;
                    }
                }
            };

            bool allMatches = true;

            Type type = this.GetType();
            Type typeOfOriginal = original.GetType();
            var propertiesOfOriginal = typeOfOriginal.GetTypeInfo().DeclaredProperties;

            // Objects whose types have different names never match.
            if (typeOfOriginal.Name != type.Name)
            {
                return false;
            }

            foreach (var prop in propertiesOfOriginal)
            {
                bool isIgnored = false;
                // Properties marked SugarColumn with IsIgnore = true, such as computed values that
                // have no column, are left out of the comparison.
                foreach (var attr in prop.CustomAttributes.Where(a => a.AttributeType.Name == "SugarColumn").ToList())
                {
                    foreach (var parameter in attr.NamedArguments)
                    {
                        if (parameter.MemberName == "IsIgnore")
                        {
                            if (parameter.TypedValue.Value is bool)
                            {
                                bool value = (bool)parameter.TypedValue.Value;
                                if (value)
                                {
                                    isIgnored = true;
                                }
                            }
                        }
                    }
                }

                if (!isIgnored)
                {
                    try
                    {
                        var getter = prop.GetMethod;
                        object myValue = type.GetTypeInfo().DeclaredProperties.First(info => info.Name == prop.Name).GetMethod?.Invoke(this, null);
                        object value2 = getter.Invoke(original, null);
                        // Both values null counts as a match; exactly one null is a mismatch.
                        if (myValue != null && value2 != null)
                        {
                            bool valuesMatch = false;
                            funcDict.TryGetValue(myValue.GetType(), out var func);
                            if (func != null)
                            {
                                valuesMatch = func(myValue, value2);
                            }
                            else
                            {
                                valuesMatch = myValue.Equals(value2);
                            }

                            if (!valuesMatch)
                            {
                                allMatches = false;
                            }
                        }
                        else if ( ( myValue == null && value2 != null)
                             || (myValue != null && value2 == null))
                        {
                            allMatches = false;
                        }
                    }
                    catch (Exception)
                    {
                        // Any reflection or comparer exception, for example a property missing on
                        // this type, marks the objects as different.
                        allMatches = false;
                    }
                }
            }

            return allMatches;
        }
    }
}
