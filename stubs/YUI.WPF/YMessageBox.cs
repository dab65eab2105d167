// Stand-in for YUI.WPF's YMessageBox (a WPF UI library no registry here serves): a console
// message box with only the members Talrodex.Core calls.
using System;
using System.Windows;

namespace YUI.WPF.YControls
{
    public static class YMessageBox
    {
        /// <summary>
        /// Reports an error or a notice on standard error.
        /// </summary>
        public static bool? ShowWindow(string message, bool flag)
        {
            Console.Error.WriteLine(message);
            return true;
        }

        /// <summary>
        /// Asks a Yes/No question on the console: true for y or yes in any case, false for
        /// anything else and at the end of input.
        /// </summary>
        public static bool? ShowWindow(string message, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            Console.Error.WriteLine($"{caption}: {message} [y/N]");
            string answer = Console.ReadLine()?.Trim();
            return string.Equals(answer, "y", StringComparison.OrdinalIgnoreCase)
                || string.Equals(answer, "yes", StringComparison.OrdinalIgnoreCase);
        }
    }
}
