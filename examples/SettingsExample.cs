/*
 * Stores or reads two values through AppSettingsCore. set writes the text and an interval given in
 * minutes, and then falls through to the same printing as get, which only prints. ExampleSettings
 * wraps one AppSettingsCore instance in static properties. Their getters call GetSetting with a
 * default value and their setters call SetSetting with the new value.
 */
using System;
using System.Runtime.CompilerServices;
using AppSettingsLibrary;

namespace Examples
{
    /// <summary>
    /// settings set &lt;text&gt; &lt;minutes&gt; | settings get: stores a string and a TimeSpan under
    /// HKCU\Software\SecurityExamples\Settings, or prints them back.
    /// </summary>
    public static class SettingsExample
    {
        public static int Run(string[] args)
        {
            if (args.Length == 3 && args[0] == "set")
            {
                ExampleSettings.Text = args[1];
                // double.Parse uses the current culture, so the decimal separator follows the
                // machine. With a dot separator, 1.5 gives 00:01:30.
                ExampleSettings.Interval = TimeSpan.FromMinutes(double.Parse(args[2]));
            }
            else if (args.Length != 1 || args[0] != "get")
            {
                Console.Error.WriteLine("usage: settings set <text> <minutes> | settings get");
                return 2;
            }
            // After set, the values are read back from the store rather than echoed from the
            // arguments.
            Console.WriteLine("Text: " + ExampleSettings.Text);
            Console.WriteLine("Interval: " + ExampleSettings.Interval);
            return 0;
        }
    }

    /// <summary>
    /// Each property is a setting named after itself.
    /// </summary>
    internal static class ExampleSettings
    {
        /// <summary>
        /// One store is shared by both properties and is created when the class is first used.
        /// </summary>
        private static AppSettingsCore settings = new AppSettingsCore("Settings", "SecurityExamples");

        internal static string Text
        {
            // GetSetting and SetSetting are given no setting name, only a default or a value.
            // NoInlining keeps each accessor a distinct method on the call stack, so keep it on
            // any accessor written this way.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return settings.GetSetting<string>("(none)"); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { settings.SetSetting<string>(value); }
        }

        /// <summary>
        /// A missing value reads as TimeSpan.Zero, just as a missing Text reads as (none).
        /// </summary>
        internal static TimeSpan Interval
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return settings.GetSetting<TimeSpan>(TimeSpan.Zero); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { settings.SetSetting<TimeSpan>(value); }
        }
    }
}
