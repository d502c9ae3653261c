/*
 * Sets up process-wide error handling in the constructor. At startup it picks one of two colour
 * and text resource sets, depending on whether a file named "evsaro" exists in the application's
 * base directory. OnStartup swaps the merged resource dictionaries before it creates the settings
 * model and binds logging to it, and OnExit shuts logging down. The choice is exposed through the
 * static UseTestTheme flag, which other pages read to change links and to skip update steps.
 */
using ELRITOR.Dialogs;
using ELRITOR.Helpers;
using NLog;
using System;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;

namespace ELRITOR
{
    public partial class App : Application
    {
        private readonly static NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set once in OnStartup and only read elsewhere; it stays false until startup has run.
        /// </summary>
        public static bool UseTestTheme { get; private set; }
        /// <summary>
        /// These form two pairs, each with a default and an alternate resource for one dictionary
        /// slot; OnStartup picks one from each pair by the same flag.
        /// </summary>
        private static readonly Uri ThemeDefaultUri = new Uri("Resources/Styles/Colors.xaml", UriKind.Relative);
        private static readonly Uri ThemeILinkUri = new Uri("Resources/Styles/ColorsProm.xaml", UriKind.Relative);
        private static readonly Uri TextDefaultUri = new Uri("Resources/Language/elritorText.xaml", UriKind.Relative);
        private static readonly Uri TextILinkUri = new Uri("Resources/Language/iLinkText.xaml", UriKind.Relative);

        SettingsAppModel _settings;

        public App()
        {   

            // Last-chance handler for exceptions on any thread: it logs the message, the stack
            // trace and whether the runtime is terminating, shows the message (plus the inner
            // message, if any) in a box, then asks the application to shut down.
            void AppDomain_CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
            {
                Exception ex = (Exception)e.ExceptionObject;

                Logger.Error("UnhandledException caught : " + ex.Message);
                Logger.Error("UnhandledException StackTrace : " + ex.StackTrace);
                Logger.Fatal("Runtime terminating: {0}", e.IsTerminating);

                MessageBox.Show(
                    $"{ex.Message}{(ex.InnerException != null ? "\n" + ex.InnerException.Message : "")}",
                    "Application Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );

                Application.Current.Shutdown();
            }

            AppDomain.CurrentDomain.UnhandledException += AppDomain_CurrentDomain_UnhandledException;
            // UI-thread exceptions are logged with full type, message and stack for the exception
            // and its first inner exception, then marked handled, so the application keeps running
            // instead of reaching the handler above.
            Application.Current.Dispatcher.UnhandledException += (sender, args) =>
            {
                Exception ex = args.Exception;
                var sb = new StringBuilder();
                sb.AppendLine("⚠\uFE0F Unhandled dispatcher exception:");
                sb.AppendLine("Type: " + ex.GetType().FullName);
                sb.AppendLine("Message: " + ex.Message);
                sb.AppendLine("StackTrace:");
                sb.AppendLine(ex.StackTrace);
                if (ex.InnerException != null)
                {
                    sb.AppendLine();
                    sb.AppendLine("Inner Exception:");
                    sb.AppendLine("Type: " + ex.InnerException.GetType().FullName);
                    sb.AppendLine("Message: " + ex.InnerException.Message);
                    sb.AppendLine("StackTrace:");
                    sb.AppendLine(ex.InnerException.StackTrace);
                }
                Logger.Fatal(ex, sb.ToString());
                args.Handled = true;
            };
            
        }
        private void ApplyDictionary(Uri uri, params string[] dictionaryFileNames)
        {
            // Removes at most one dictionary, the first whose Source ends with any given name
            // regardless of case, then appends the new one; later merged dictionaries win on key
            // lookup, so the new one takes effect. For example, ApplyTheme(ThemeILinkUri) replaces
            // a merged Colors.xaml with ColorsProm.xaml.
            var merged = Resources.MergedDictionaries;

            // Удаляем словари с такими же именами
            var existing = merged.FirstOrDefault(d =>
                d.Source != null && dictionaryFileNames.Any(name =>
                    d.Source.OriginalString.EndsWith(name, StringComparison.OrdinalIgnoreCase)));

            if (existing != null)
                merged.Remove(existing);

            // Добавляем новый
            merged.Add(new ResourceDictionary { Source = uri });
        }
        private void ApplyTheme(Uri themeUri)
        {
            ApplyDictionary(themeUri, "Colors.xaml", "ColorsProm.xaml");
        }

        private void ApplyText(Uri textUri)
        {
            ApplyDictionary(textUri, "elritorText.xaml", "iLinkText.xaml");
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The file's content is never read; only its presence decides the flag.
            UseTestTheme = File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "evsaro"));

            ApplyTheme(UseTestTheme ? ThemeILinkUri : ThemeDefaultUri);
            ApplyText(UseTestTheme ? TextILinkUri : TextDefaultUri); 


            // The settings model is held in a field for the application's lifetime and handed to
            // NLogConfigurator.Bind after the resources are in place.
            _settings = new SettingsAppModel();
            NLogConfigurator.Bind(_settings);

            LogManager.GetCurrentClassLogger().Info("Приложение запущено");
        }
        protected override void OnExit(ExitEventArgs e)
        {
            // Flushes and closes the NLog targets so that messages logged just before exit are not
            // lost.
            LogManager.Shutdown();
            base.OnExit(e);
        }
    }
}
