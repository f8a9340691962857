/*
 * Evaluates configurable rules written as DynamicExpresso expression strings: each rule has a
 * condition, and when it holds, each action's value expression is computed and written into a
 * property of one of the target objects. BuildInterpreter creates one interpreter per ApplyRules
 * call. That interpreter exposes the source objects as variables named after their runtime type,
 * plus helper functions and referenced types. SetValue resolves an action's "ClassName.FieldName"
 * path against the targets through GetKnownTargets, also keyed by type name, and converts the
 * value by reflection. Objects of type BelegData can be addressed as "Beleg", both as sources and
 * as targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DynamicExpresso;
using EinkaufsMonitorBL.Data.Types.HT;
using Serilog;

namespace EinkaufsMonitorBL.Scripts
{
    public class RuleEngine
    {
        public static Interpreter BuildInterpreter(object[]? sources)
        {
            var interpreter = new Interpreter();

            // Register helper functions
            RegisterHelperFunctions(interpreter);
            // Referencing these types lets expressions use their names directly, for example
            // Math.Max(a, b) or a PruefungStatus member.
            interpreter.Reference(typeof(PruefungStatus));
            interpreter.Reference(typeof(Math));

            // expose sources
            foreach (var src in sources)
            {
                // Null sources are skipped, so they never become variables.
                if (src == null) continue;

                var type = src.GetType();
                var varName = type.Name;

                // The variable name is the short type name without namespace; only BelegData is
                // renamed, to Beleg.
                if (varName == "BelegData")
                    varName = "Beleg";

                interpreter.SetVariable(varName, src, type);
            }

            return interpreter;
        }

        /// <summary>
        /// Rules run in list order against one interpreter, so an action's result is only visible
        /// to later rules if that target object was also passed as a source. Returns true when at
        /// least one condition was true and all of that rule's actions completed.
        /// </summary>
        public bool ApplyRules(UebertragungsRegeln rules, object[]? sources, object[] targets)
        {
            var interpreter = BuildInterpreter(sources);

            bool isModified = false;

            foreach (var regel in rules.Regeln)
            {
                try
                {
                    // The condition must evaluate to bool; any other result makes Eval throw, and
                    // the rule is logged as failed.
                    bool condition = interpreter.Eval<bool>(regel.Bedingung);
                    if (condition)
                    {
                        Log.Debug("Regel erfüllt: " + regel.Bedingung);
                        foreach (var aktion in regel.Aktionen)
                        {
                            var value = interpreter.Eval(aktion.Wert);
                            SetValue(targets, aktion.Feld, value);
                        }

                        isModified = true;
                    }
                }
                catch (Exception ex)
                {
                    // A failing condition, action expression or SetValue call is only logged, and
                    // evaluation moves on to the next rule. Actions of that rule that already ran
                    // stay applied, and the rule does not count toward the return value.
                    Log.Error(ex, $"Fehler bei der Regel-Auswertung: '{regel.Bedingung}'");
                }
            }

            return isModified;
        }

        /// <summary>
        /// Example: "Beleg.Feld" splits into target "Beleg" and property "Feld"; paths such as
        /// "Feld" or "A.B.C" throw here.
        /// </summary>
        private void SetValue(object[] targets, string fieldPath, object value)
        {
            var parts = fieldPath.Split('.');
            if (parts.Length != 2)
            {
                throw new InvalidOperationException($"Invalid field path: '{fieldPath}'. Expected format: ClassName.FieldName");
            }

            var targetClassName = parts[0];
            var targetFieldName = parts[1];

            // The target dictionary is rebuilt for every action.
            var knownTargets = GetKnownTargets(targets);
            knownTargets.TryGetValue(targetClassName, out var target);
            if (target == null) throw new InvalidOperationException($"Target object '{targetClassName}' not found.");

            var prop = target.GetType().GetProperty(targetFieldName, BindingFlags.Public | BindingFlags.Instance);
            if (prop == null)
                throw new InvalidOperationException($"Field '{targetFieldName}' does not exist in '{targetClassName}'.");
            if (!prop.CanWrite)
                throw new InvalidOperationException($"Field '{targetFieldName}' in '{targetClassName}' is read-only.");

            // Nullable<T> property types are converted to their underlying type, and a null value
            // leaves them null; Convert.ChangeType throws for a null value on other value types,
            // which fails the rule.
            var underlyingType = Nullable.GetUnderlyingType(prop.PropertyType);
            // Convert.ChangeType converts the evaluated value. For example, a double 2.5 written
            // to an int property becomes 2 (round half to even), and a string is parsed using the
            // current culture.
            var converted = underlyingType != null && value == null
                ? null
                : Convert.ChangeType(value, underlyingType ?? prop.PropertyType);
            prop.SetValue(target, converted);
        }

        public static Dictionary<string, object> GetKnownTargets(object[] targets)
        {
            // Keys are short type names; two targets of the same type make ToDictionary throw an
            // ArgumentException.
            var knownTargets = targets.ToDictionary(t => t.GetType().Name, t => t);

            // Auto Insert Alias for Beleg
            if (knownTargets.ContainsKey("BelegData"))
            {
                var belegData = knownTargets["BelegData"];
                // Both keys point to the same instance, so writes through Beleg.X and BelegData.X
                // change the same object.
                knownTargets.Add("Beleg", belegData);
            }

            return knownTargets;
        }


        private static void RegisterHelperFunctions(Interpreter interpreter)
        {
            // ToUpper and ToLower use the current culture and return null for a null string;
            // FormatDate returns null for a null date.
            interpreter.SetFunction("ToUpper", new Func<string, string>(s => s?.ToUpper()));
            interpreter.SetFunction("ToLower", new Func<string, string>(s => s?.ToLower()));
            interpreter.SetFunction("FormatDate", new Func<DateTime?, string, string>((d, format) => d?.ToString(format)));
            interpreter.SetFunction("IsNullOrEmpty", new Func<string, bool>(string.IsNullOrEmpty));
            interpreter.SetFunction("IsNull", new Func<object, bool>(o => o == null));
            interpreter.SetFunction("Abs", new Func<decimal, decimal>(value => Math.Abs(value)));
            // The nullable overloads return 0 for null instead of propagating null.
            interpreter.SetFunction("Abs", new Func<decimal?, decimal>(value => value is null ? 0 : Math.Abs(value.Value)));
            interpreter.SetFunction("Abs", new Func<double, double>(value => Math.Abs(value)));
            interpreter.SetFunction("Abs", new Func<double?, double>(value => value is null ? 0 : Math.Abs(value.Value)));
            // Math.Round on decimal uses round half to even: Round(2.345m, 2) gives 2.34.
            interpreter.SetFunction("Round", new Func<decimal, int, decimal>((value, digits) => Math.Round(value, digits)));
            // Builds a three-item tuple, either typed as a PruefungStatus plus two strings or as
            // three plain objects.
            interpreter.SetFunction("Tuple3PruefungStatus", new Func<PruefungStatus, string, string, Tuple<PruefungStatus, string, string>>((item1, item2, item3) => Tuple.Create(item1, item2, item3)));
            interpreter.SetFunction("Tuple3", new Func<object, object, object, Tuple<object, object, object>>((item1, item2, item3) => Tuple.Create(item1, item2, item3)));
        }
    }
}
