using System.Linq;
using System.Text.Json;

namespace EinkaufsMonitorBL.Scripts
{
    /// <summary>
    /// Erzeugt aus den übergebenen Objekten ein JSON-String, das die Namen
    /// der Klassen und ihre Properties (mit Typnamen) enthält.
    /// </summary>
    public static class RuleMetadataGenerator
    {
        /// <summary>
        /// Erzeugt für die Quell- und Zielobjekte ein JSON mit Typen und Eigenschaften.
        /// </summary>
        /// <param name="sources">Array von Quellobjekten</param>
        /// <param name="targets">Array von Zielobjekten</param>
        /// <returns>JSON-String mit Metadaten</returns>
        public static string GenerateMetadata(object[] sources, object[] targets)
        {
            // Null arrays become empty so the JSON still carries both lists, just empty, instead
            // of failing in Select.
            sources ??= System.Array.Empty<object>();
            targets ??= System.Array.Empty<object>();

            // Properties is one string per class, not a nested array, e.g. "Menge:Int32?;
            // Name:String".
            return JsonSerializer.Serialize(
                new
                {
                    Sources = sources.Select(obj => new
                    {
                        Name = GetTypeName(obj),
                        FullName = obj.GetType().FullName,
                        Properties = GetPropertyMetadataAsString(obj.GetType())
                    }),
                    Targets = targets.Select(obj => new
                    {
                        Name = GetTypeName(obj),
                        FullName = obj.GetType().FullName,
                        Properties = GetPropertyMetadataAsString(obj.GetType())
                    })
                },
                new JsonSerializerOptions
                {
                    WriteIndented = true
                }
            );
        }

        /// <summary>
        /// Ersetzt für das `BelegData`-Objekt den Typnamen durch "Beleg".
        /// </summary>
        /// <param name="obj">Instanz, von der der Name bestimmt wird</param>
        /// <returns>Passender Klassenname</returns>
        private static string GetTypeName(object obj)
        {
            // Only the short type name is used, so classes with the same name in different
            // namespaces get the same Name; FullName keeps them apart.
            var typeName = obj.GetType().Name;
            // Only the exact name "BelegData" is renamed, so rule fields are written as "Beleg.X"
            // for this object.
            if (typeName == "BelegData")
            {
                typeName = "Beleg";
            }

            return typeName;
        }

        /// <summary>
        /// Erstellt eine CSV-Liste aller öffentlichen, les- und schreibbaren
        /// Properties im Format "PropertyName:FriendlyTypeName".
        /// </summary>
        /// <param name="type">Typ, dessen Properties gelistet werden</param>
        /// <returns>CSV-String der Properties</returns>
        private static string GetPropertyMetadataAsString(System.Type type)
        {
            // Read-only and write-only properties are left out, since an action has to be able to
            // assign the field.
            var properties = type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
               .Where(p => p.CanRead && p.CanWrite)
               .Select(p => $"{p.Name}:{GetFriendlyTypeName(p.PropertyType)}");

            return string.Join("; ", properties);
        }

        /// <summary>
        /// Gibt einen freundlichen Typnamen zurück, inklusive "?" für nullable Types.
        /// </summary>
        /// <param name="type">Zu beschreibender Typ</param>
        /// <returns>Freundlicher Typname</returns>
        private static string GetFriendlyTypeName(System.Type type)
        {
            // Nullable<T> would otherwise show as "Nullable`1"; e.g. int? shows as "Int32?". Other
            // generic types keep their raw name, such as "List`1".
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Nullable<>))
            {
                return System.Nullable.GetUnderlyingType(type).Name + "?";
            }
            return type.Name;
        }
    }
}
