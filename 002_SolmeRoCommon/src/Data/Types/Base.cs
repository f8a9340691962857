using System.Reflection;
using SqlSugar;

namespace SolmeRo.Common.Data.Types;

/// <summary>
/// Basisklasse, von der alle Klassen für die Datenspeicherung erben.
/// Stellt grundlegende Eigenschaften wie ID und Erstellungsdatum bereit.
/// </summary>
public class Base : IBase
{
    private Guid _guidID;

    /// <summary>
    /// Initialisiert eine neue Instanz von Base und setzt das Erstellungsdatum auf den aktuellen Zeitpunkt.
    /// </summary>
    public Base()
    {
        // Rows loaded from the database overwrite this timestamp with the stored value.
        Created = DateTime.Now;
    }

    /// <summary>
    /// Eindeutiger Bezeizer pro Datensatz.
    /// Wird automatisch generiert, falls noch nicht gesetzt.
    /// </summary>
    [SugarColumn(IsPrimaryKey = true)]
    public Guid ID
    {
        get
        {
            // ID wird automatisch erstellt, falls nicht gesetzt
            if (_guidID == Guid.Empty)
            {
                _guidID = Guid.NewGuid();
            }

            return _guidID;
        }
        set => _guidID = value;
    }
    /// <summary>
    /// Zeitpunkt der Erstellung des Datensatzes.
    /// </summary>
    public DateTime Created { get; set; }


    /// <summary>
    /// Vergleicht die Eigenschaften zweier Instanzen vom Typ IBase miteinander
    /// und prüft auf Gleichheit (bzw. ungenaue Gleichheit bei bestimmten Typen).
    /// </summary>
    /// <param name="original">Die zu vergleichende Instanz.</param>
    /// <returns>True, wenn alle Eigenschaften gleich sind, sonst False.</returns>
    public bool CheckProperties(IBase original)
    {
        var comparers = new Dictionary<Type, Func<object, object, bool>>
        {
            {
                typeof(byte[]),
                (a, b) =>
                {
                    var byte1 = (byte[]) a;
                    var byte2 = (byte[]) b;
                    if (byte1.Length != byte2.Length)
                    {
                        return false;
                    }

                    for (var i = 0; i < byte1.Length; i++)
                    {
                        if (byte1[i] != byte2[i])
                        {
                            return false;
                        }
                    }

                    return true;
                }
            },

            {
                typeof(DateTime),

                (a, b) =>
                {
                    var date1_loc = (DateTime)a;
                    var date2_loc = (DateTime)b;
                    // DateTimes count as equal down to the second, which ignores sub-second
                    // precision lost when the value goes through the database. Kind is not
                    // compared.
                    if (date1_loc.Date != date2_loc.Date || date1_loc.Hour != date2_loc.Hour || date1_loc.Minute != date2_loc.Minute || date1_loc.Second != date2_loc.Second)
                    {
                        return false;
                    }

                    return true;
                }
            },

            {
                typeof(decimal),

                (a, b) =>
                {
                    var dec1 = (decimal)a;
                    var dec2 = (decimal)b;
                    // Decimals within 0.0001 of each other count as equal. For example, 1.00005
                    // and 1.0001 compare equal.
                    if (Math.Abs(dec1 - dec2) > 0.0001m)
                    {
                        return false;
                    }

                    return true;
                }
            }


        };

        // Alle Eigenschaften der Objekte vergleichen ob diese
        // identisch sind.

        var isEquals = true;
        var type1 = GetType();
        var type2 = original.GetType();

        // Only properties declared directly on the runtime type are compared. Inherited ones, such
        // as ID and Created from Base, are left out.
        var props = type2.GetTypeInfo().DeclaredProperties;

        // Types are matched by short name only, so same-named classes from different namespaces
        // pass this check.
        if (type2.Name != type1.Name)
        {
            return false;
        }

        foreach (var prop in props)
        {
            var ignoreIt = false;
            // Properties marked SugarColumn(IsIgnore = true), such as computed ones, are left out
            // of the comparison.
            var annotations = prop.CustomAttributes.Where(a => a.AttributeType.Name ==
                                                               "SugarColumn").ToList();
            foreach (var attribut in annotations)
            {
                foreach (var namedArg in attribut.NamedArguments)
                {
                    if (namedArg.MemberName == "IsIgnore")
                    {
                        if (namedArg.TypedValue.Value is bool lisIgnore)
                        {
                            if (lisIgnore)
                            {
                                ignoreIt = true;
                            }
                        }
                    }
                }
            }

            if (!ignoreIt)
            {
                try
                {
                    var getMethod = prop.GetMethod;
                    // A property missing on this instance throws here. The catch turns that into
                    // "not equal".
                    var otherPropInfo = type1.GetTypeInfo().DeclaredProperties.First(info => info.Name == prop.Name);
                    var val = otherPropInfo.GetMethod?.Invoke(this, null);

                    var val2 = getMethod.Invoke(original, null);

                    // Nur wenn beide Objekte nicht NULL sind, werden die Werte miteinander verglichen
                    if (val != null && val2 != null)
                    {
                        // Standardfunktion zum Vergleich ist immer Equals
                        var compareFunc = false;

                        // Sonst steht vielleicht ein Alternativvergleich zur Verfügung
                        comparers.TryGetValue(val.GetType(), out var a);
                        if (a != null)
                        {
                            compareFunc = a(val, val2);
                        }
                        else
                        {
                            compareFunc = val.Equals(val2);
                        }

                        // Sind die Werte nicht gemeinsam identisch -> flag ist false.
                        if (!compareFunc)
                        {
                            isEquals = false;
                        }
                    }
                    else
                    {
                        //Wenn val oder val2 gleich Null ist aber nicht beide,
                        //dann müssen die Objekte unterschiedlich sein.
                        if (val == null && val2 != null || val != null && val2 == null)
                        {
                            isEquals = false;
                        }
                    }
                }
                catch (Exception e)
                {
                    isEquals = false;
                }
            }
        }

        return isEquals;
    }

    /// <summary>
    /// Kopiert alle Eigenschaften von einer anderen Base-Instanz.
    /// </summary>
    /// <param name="original">Die Base-Instanz, deren Eigenschaften kopiert werden sollen.</param>
    public void CopyProperties(Base original)
    {

        var type1 = GetType();
        var thisTypeInfo = type1.GetTypeInfo();
        var type2 = original.GetType();

        // The loop copies only properties declared directly on the source type, not inherited ones
        // like ID and Created.
        var props = type2.GetTypeInfo().DeclaredProperties;

        // Falls die Klasse erbt, muss man bei unterschiedlichen Typen die explicit richtige Methode holen
        if (type2.Name != type1.Name)
        {
            // Only one level of inheritance is checked. type1 is reassigned here, and the lookup
            // below uses it.
            var type = thisTypeInfo.BaseType;
            if (type.Name == type2.Name)
            {
                type1 = type;
            }
        }

        foreach (var prop in props)
        {
            try
            {
                var getMethod = prop.GetMethod;
                var propInfo = type1.GetTypeInfo().DeclaredProperties.First(info => info.Name == prop.Name);
                // Properties without a setter, or missing on this type, are skipped without any
                // error, so a copy can be partial.
                propInfo.SetMethod?.Invoke(this, new[] { getMethod.Invoke(original, null) });
            }
            catch (Exception)
            {
            }
        }

    }
}
