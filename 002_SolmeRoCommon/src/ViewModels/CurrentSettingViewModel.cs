/*
 * Holds one Settings entry for editing and exposes its value through a separate bindable property
 * per setting type: numeric, password, options, action, and the plain string value. Assigning
 * CurrentSetting fills these from the entry. Later edits to the bindable properties write back
 * into CurrentSetting.Value, set IsDirty and IsValid, and forward those two flags through the
 * IsDirtyChanged and IsValidChanged events. For action settings, DoAction locates a method by name
 * across the loaded assemblies and runs it on an instance taken from the Autofac container.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolmeRo.CommonBL.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using SolmeRo.CommonBL.Data.Types;

namespace SolmeRo.Common.ViewModels
{
    [ObservableObject]
    public partial class CurrentSettingViewModel
    {
        private Settings _currentSetting;
        
        [ObservableProperty]
        private bool isDirty;
        [ObservableProperty]
        private bool isValid;
        [ObservableProperty]
        private string numericValue;
        [ObservableProperty]
        private string passwordValue;
        [ObservableProperty]
        private string stringValue;
        [ObservableProperty]
        private string actionName;
        [ObservableProperty]
        private List<string> options;

        
        
        /// <summary>
        /// Raised from the generated change callbacks, so a handler runs only when the flag
        /// actually changes value, not on every assignment.
        /// </summary>
        public event EventHandler<BoolChangedEventArgs> IsDirtyChanged;
        public event EventHandler<BoolChangedEventArgs> IsValidChanged;
        /// <summary>
        /// True only while the CurrentSetting setter runs; OnStringValueChanged checks it so that
        /// loading an entry does not count as an edit.
        /// </summary>
        private bool _init;
        public Settings CurrentSetting
        {
            get { return _currentSetting; }
            // The setter assigns the generated backing fields directly rather than the properties,
            // so the OnXChanged callbacks below do not run while an entry is loaded.
            set {
                _init = true;
                
                try
                {
                    _currentSetting = value;
                    if (value == null)
                    {
                        return;
                    }


                    try
                    {
                        if (value.Type == "numeric")
                        {
                            try
                            {
                                numericValue = value.Value;
                            }
                            catch (Exception)
                            {
                                numericValue = "0";
                            }
                        }
                        if (value.Type == "password")
                        {
                            // Stored values are encoded; the bindable property holds the decoded
                            // text, and CheckPasswords encodes it again on every edit.
                            passwordValue = PasswordHelper.Decode( value.Value);
                        }

                        if(value.Type == "options")
                        {
                            // Entries are separated by ';' and trimmed, so "a; b ;c" becomes
                            // ["a","b","c"]. A null Options string throws here, and the inner
                            // catch logs it.
                            var ops = value.Options.Split(';').Select(x => x.Trim()).ToList();
                        
                            options = ops;
                        }

                        if (value.Type == "action")
                        {
                            actionName = value.Options;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e,"Fehler in Set CurrentSetting");
                    }

                    // Runs after the inner catch, so the raw value is still copied even when the
                    // type-specific handling above failed.
                    stringValue = value.Value;
                }
                finally
                {
                    _init = false;
                }


            }
        }


        public CurrentSettingViewModel()
        {
            IsValid = true;
        }

        [RelayCommand]
        private async Task DoAction()
        {
            try
            {
                if(string.IsNullOrEmpty(ActionName))
                {
                    return;
                }
                else
                {
                    var methodName = ActionName;

                    // Skips non-dynamic assemblies whose names start with the listed framework
                    // prefixes, and all dynamic ones, before searching the remaining types in load
                    // order.
                    var assemblys = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.FullName.StartsWith("System")
                        && !a.FullName.StartsWith("Microsoft")
                        && !a.FullName.StartsWith("netstandard")
                        && !a.FullName.StartsWith("Community")
                        && !a.IsDynamic);

                    Type type = null;
                    MethodInfo method = null;


                    bool found = false;

                    foreach (Assembly assembly in assemblys)
                    {
                        foreach (Type t in assembly.GetTypes())
                        {

                            // Takes the first type that has a public instance method with this
                            // name returning Task or a subtype. Overloaded names make GetMethod
                            // throw, which ends in the outer catch.
                            method = t.GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance);
                            if (method != null && typeof(Task).IsAssignableFrom(method.ReturnType))
                            {
                                type = t;
                                found = true;
                                break;
                            }
                        }

                        if (found)
                        {
                            break;
                        }


                    }

                    if (type == null || method == null)
                    {
                        Console.WriteLine("Methode nicht gefunden.");
                        return;
                    }

                    // 2. Instanz erstellen (mit Autofac via Interface)
                    var interfaces = type.GetInterfaces();

                    foreach (var iface in interfaces)
                    {
                        Console.WriteLine($"Typ {type.Name} implementiert Interface: {iface.Name}");
                    }

                    // Uses the first interface the type reports as the Autofac service key; the
                    // found method is then invoked on whatever the container returns for it, with
                    // no arguments.
                    Type interfaceType = interfaces
                        .FirstOrDefault(i => true);

                    if (interfaceType == null)
                    {
                        Console.WriteLine("Interface nicht gefunden.");
                        return;
                    }

                    // Autofac-Container löst die Instanz über Interface auf
                    var instance = AppCommon.Container.Resolve(interfaceType);

                    if (instance == null)
                    {
                        Console.WriteLine("Instanz nicht gefunden.");
                        return;
                    }

                    await (Task)method.Invoke(instance, null);

                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        private void CheckPasswords()
        {
            IsValid = true;
            
            // Writes straight into the setting; IsValid is set true unconditionally because no
            // rule is checked here.
            CurrentSetting.Value = PasswordHelper.Encode(PasswordValue);

        }


        partial void OnIsDirtyChanged(bool value)
        {
            IsDirtyChanged?.Invoke(this, new BoolChangedEventArgs() { BoolValue = value });
        }

        partial void OnIsValidChanged(bool value)
        {
            IsValidChanged?.Invoke(this,new BoolChangedEventArgs() { BoolValue=value});
        }

        partial void OnNumericValueChanged(string value)
        {
            // Marked dirty even when the text is rejected below.
            IsDirty = true;
            try
            {
                // Uses the current culture for parsing; "abc" throws FormatException, so IsValid
                // becomes false and CurrentSetting.Value keeps its previous content. A null string
                // converts to 0 and is accepted.
                var test = Convert.ToDouble(value);
                IsValid = true;
                CurrentSetting.Value = value;
            }
            catch (Exception e)
            {
                IsValid = false;
            }
            
        }

        partial void OnPasswordValueChanged(string value)
        {
            CheckPasswords();
            IsDirty = true;
        }

        partial void OnStringValueChanged(string value)
        {
            if (_init)
            {
                return;
            }

            // For options settings, where Options is non-null, an empty selection is ignored, so
            // clearing the picker leaves the stored value and the dirty flag unchanged.
            if (string.IsNullOrEmpty(value) && Options != null)
            {
                return;
            }

            

            IsDirty = true;
            CurrentSetting.Value = value;
        }
    }
}
