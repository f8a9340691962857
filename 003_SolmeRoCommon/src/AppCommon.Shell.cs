using Autofac;
using SolmeRo.CommonBL.Services;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Linq;
using System.Threading;
using WinRT.Interop;

namespace SolmeRo.Common
{
    /// <summary>
    /// The members of AppCommon that work on the Shell window (a XAML page); this file is built
    /// with the XAML pages. Moved here unchanged from AppCommon.cs.
    /// </summary>
    public static partial class AppCommon
    {
        public static Views.Shell? Shell { get; private set; }

        /// <summary>
        /// Creates and activates the main window and remembers its handle for the pickers. It sets
        /// _launched, which is one of the conditions the deferred init waits for. The window is
        /// maximised only when its presenter is an OverlappedPresenter.
        /// </summary>
        public static void OnLaunched(LaunchActivatedEventArgs args)
        {
            Shell = new();
            Shell.Activate();
            Shell.Closed += _shell_Closed;
            Shell.Title = AppCommon.ApplicationName;

            //Task delay is needed to make view visible in WWID normal mode!
            Thread.Sleep(200);
            MainRoot = Shell.Content as FrameworkElement;

            _hWnd = WindowNative.GetWindowHandle(Shell);
            AppWindow appWindow = AppWindow.GetFromWindowId(Win32Interop.GetWindowIdFromWindow(_hWnd));

            if (appWindow is not null)
            {
                appWindow.Closing += AppWindow_Closing;
                appWindow.SetIcon("Assets\\install\\logo32.ico");

                if (appWindow.Presenter is OverlappedPresenter presenter)
                {
                    presenter.Maximize();
                }
                MainAppWindow = appWindow;
            }
            _launched = true;

        }

        /// <summary>
        /// OnAppWindowClosing runs first so subscribers can set args.Cancel. The pane state and
        /// window bounds are still saved even when closing is cancelled. Only the log line depends
        /// on Cancel.
        /// </summary>
        private static void AppWindow_Closing(AppWindow sender, AppWindowClosingEventArgs args)
        {
            OnAppWindowClosing?.Invoke(null, args);
            var ls = Container.Resolve<ILocalSettingsService>();

            ls.SetBoolValue("AppCommon_IsPaneOpen", Shell.GetPaneOpen());

            if (MainAppWindow is not null)
            {
                //save position
                var x = MainAppWindow.Position.X;
                var y = MainAppWindow.Position.Y;

                var cx = MainAppWindow.Size.Width;
                var cy = MainAppWindow.Size.Height;

                // MW_state is written only for an overlapped presenter. The position and size keys
                // are written for any presenter.
                if (MainAppWindow.Presenter is OverlappedPresenter op)
                {
                    var state = op.State;
                    ls.SetValue("MW_state", state.ToString());
                }

                ls.SetValue("MW_posX", x.ToString());
                ls.SetValue("MW_posY", y.ToString());
                ls.SetValue("MW_sizeX", cx.ToString());
                ls.SetValue("MW_sizeY", cy.ToString());
            }

            if (!args.Cancel)
            {
                Serilog.Log.Information("Die Anwendung wird geschlossen");
            }
        }

        static partial void SetMenuPaneStatus()
        {

            var ls = Container.Resolve<ILocalSettingsService>();
            // A missing key defaults to "true", so the pane starts open on first run. Any stored
            // value other than "true", ignoring case, closes it.
            var ps = ls.GetValue("AppCommon_IsPaneOpen", "true").ToLower().Equals("true");
            Shell.SetPaneOpen(ps);
        }

        /// <summary>
        /// UserPage is registered only when user management is enabled. Further items come from
        /// OnSetupMenuItems subscribers.
        /// </summary>
        static partial void SetupMenuItems()
        {
            try
            {
                if (UserManagementEnabled)
                {
                    Shell.RegisterMenuItemFromSymbol(_menuTextUser, "SolmeRo.Common.Views.User.UserPage", Symbol.Contact, true);
                }

                OnSetupMenuItems?.Invoke(null, new OnSetupMenuItemsEventArgs());
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Fehler bei SetupMenuItems");
                throw;
            }
        }

        /// <summary>
        /// Items are matched by their displayed text, so _menuTextUser and _menuTextSettings must
        /// equal the texts used when the items were registered.
        /// </summary>
        static partial void HandleAdminMenuItems(bool newUserIsAdmin)
        {
            var umItem = Shell
                .GetNavigationViewItems()
                .FirstOrDefault(i => i.Content.ToString() == _menuTextUser);
            if (umItem is not null)
                umItem.Visibility = newUserIsAdmin ? Visibility.Visible : Visibility.Collapsed; //Admin

            var setItem = Shell
                .GetNavigationViewItems()
                .FirstOrDefault(i => i.Content.ToString() == _menuTextSettings);
            if (setItem is not null)
                setItem.Visibility = newUserIsAdmin ? Visibility.Visible : Visibility.Collapsed; //Admin

            // Notify other modules to sync their admin-dependent menu items
            OnHandleAdminMenuItems?.Invoke(null, new OnHandleAdminMenuItemsEventArgs { IsAdmin = newUserIsAdmin });

            // Clear active menu item to prevent phantom navigation after add/remove modules
            Shell.SetNoPageActive();
        }
    }
}
