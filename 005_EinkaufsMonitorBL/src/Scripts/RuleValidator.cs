/*
 * Checks transfer rules before they run: an interpreter built from the source objects evaluates
 * each rule's condition and each action's value, and each action's target field is checked against
 * the provided target objects, which are looked up by name. The first failing rule stops
 * validation with an exception.
 */
using DynamicExpresso;
using System.Linq;

namespace EinkaufsMonitorBL.Scripts
{
    public static class RuleValidator
    {
        public static void ValidateRules(UebertragungsRegeln rules, object[] sources, object[] targets)
        {
            var interpreter = RuleEngine.BuildInterpreter(sources);
            var knownTargets = RuleEngine.GetKnownTargets(targets);

            foreach (var regel in rules.Regeln)
            {
                // Any failure inside a rule, including the checks below, is rethrown with that
                // rule's condition and actions, keeping the original as inner exception, so only
                // the first bad rule is reported.
                try
                {
                    // Validate condition
                    interpreter.Eval(regel.Bedingung);

                    foreach (var aktion in regel.Aktionen)
                    {
                        // Validate action value/formula
                        interpreter.Eval(aktion.Wert);

                        // Validate field existence dynamically
                        var parts = aktion.Feld.Split('.');
                        // A field must be exactly "ClassName.FieldName": "Beleg.Ursprungsland"
                        // gives two parts, while "Ursprungsland" or "Beleg.Adresse.Ort" are
                        // rejected.
                        if (parts.Length != 2)
                        {
                            throw new System.InvalidOperationException($"Invalid field name '{aktion.Feld}'. Expected format: ClassName.FieldName");
                        }

                        var targetName = parts[0];
                        var fieldName = parts[1];

                        if (!knownTargets.ContainsKey(targetName))
                        {
                            throw new System.InvalidOperationException($"Target class '{targetName}' was not provided.");
                        }

                        var targetObj = knownTargets[targetName];
                        // The property is looked up by exact name on the runtime type of the
                        // provided target instance.
                        var fieldInfo = targetObj.GetType().GetProperty(fieldName);

                        if (fieldInfo == null)
                        {
                            throw new System.InvalidOperationException($"Field '{fieldName}' does not exist in target class '{targetName}'.");
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Add rule details to the exception for better UI user feedback
                    throw new System.InvalidOperationException(
                        $"Error validating rule:\n" +
                        $"Condition: {regel.Bedingung}\n" +
                        $"Actions: {string.Join(", ", regel.Aktionen.Select(a => a.Feld + "=" + a.Wert))}\n" +
                        $"Error: {ex.Message}", ex);
                }
            }
        }
    }
}
