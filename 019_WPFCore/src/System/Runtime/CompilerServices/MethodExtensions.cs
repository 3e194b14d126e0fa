using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;

// Declares the attribute the compiler uses for extension methods.
// Define DEBUGEXTENSION to leave it out.
#if !DEBUGEXTENSION
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExtensionAttribute : Attribute { }
}
#endif

namespace WELTETIX.WPFCore
{
    public static class MethodExtensions
    {
        public static bool IsSameYearMonth(this DateTime dateTime, DateTime toCompare)
        {
            if (dateTime.Month == toCompare.Month && dateTime.Year == toCompare.Year)
            {
                return true;
            }
            return false;
        }
        public static bool IsSameYearMonthDay(this DateTime dateTime, DateTime toCompare)
        {
            if (dateTime.Day == toCompare.Day && dateTime.Month == toCompare.Month && dateTime.Year == toCompare.Year)
            {
                return true;
            }
            return false;
        }
        public static int CompareYearMonth(this DateTime dateTime, DateTime toCompare)
        {
            return (toCompare.Year - dateTime.Year) * 12 + (toCompare.Month - dateTime.Month);
        }
        public static bool IsWithInRange(this DateTime dateTime, DateTime start, DateTime end)
        {
            return (dateTime >= start && dateTime <= end);
        }
        public static bool IsWithInRangeDateOnly(this DateTime dateTime, DateTime start, DateTime end)
        {
            return (dateTime.Date >= start.Date && dateTime.Date <= end.Date);
        }
        public static DateTime ReplaceDate(this DateTime dateTime, DateTime date)
        {
            return new DateTime(date.Year, date.Month, date.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond);
        }
        public static DateTime ReplaceTime(this DateTime dateTime, DateTime date)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, date.Hour, date.Minute, date.Second, date.Millisecond);
        }
        public static DateTime CeilingHour(this DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0, 0);
        }
        public static DateTime CeilingMinute(this DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, 0, 0);
        }
        public static DateTime CeilingSecond(this DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, 0);
        }

        public static short GetLoPart(this int value)
        {
            return ((short)(0x0000ffff & value));
        }
        public static short GetHiPart(this int value)
        {
            return ((short)(value >> 16));
        }
        public static int GetLoPart(this long value)
        {
            return ((int)(0x00000000ffffffff & value));
        }
        public static int GetHiPart(this long value)
        {
            return ((int)(value >> 32));
        }
        public static uint GetLoPart(this ulong value)
        {
            return ((uint)(0x00000000ffffffff & value));
        }
        public static uint GetHiPart(this ulong value)
        {
            return ((uint)(value >> 32));
        }

        /// <summary>
        /// A convenience method that executes an ICommand, checking 
        /// CanExecute first.  If it's a routed command, then we need
        /// to know the target too.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="commandParameter"></param>
        /// <param name="target"></param>
        public static void ExecuteIfEnabled(this ICommand command, object commandParameter, IInputElement target)
        {
            // Nothing to do if command isn't hooked up to a command binding
            if (command == null)
            {
                return;
            }
            // If it's a routed command, then try to execute it
            RoutedCommand routedCommand = command as RoutedCommand;
            if (routedCommand != null)
            {
                if (routedCommand.CanExecute(commandParameter, target))
                {
                    routedCommand.Execute(commandParameter, target);
                }
            }
            else
            {
                // Execute the delegated command if possible
                if (command.CanExecute(commandParameter))
                {
                    command.Execute(commandParameter);
                }
            }
        }

        /// <summary>
        /// Returns whether or not we are running in the Visual Studio WPF designer.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool IsInDesignMode(this DependencyObject obj)
        {
            return DesignerProperties.GetIsInDesignMode(obj);
        }
    }
}
