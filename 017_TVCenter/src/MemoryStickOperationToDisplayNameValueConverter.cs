/*
 * WPF one-way converter for a job button's label: ConverterParameter names the button's job, and
 * the bound value is the item's current job. When they match, the label is the localized "Cancel",
 * so the button reads as a cancel while its job runs; otherwise it shows the localized name of the
 * button's job.
 */
using System;
using System.Windows.Data;
using WELTETIX.Translation;

namespace TvApp
{
    public class MemoryStickOperationToDisplayNameValueConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Enum.Parse throws if the parameter is null or not a member name, so every binding
            // must pass a valid name.
            MemoryStickItemOperation itemOperation = (MemoryStickItemOperation)Enum.Parse(typeof(MemoryStickItemOperation), parameter as string);
            MemoryStickItemOperation memoryStickOperation = (MemoryStickItemOperation)value;

            ITranslator translator = Translator.Global;

            if (itemOperation == memoryStickOperation)
            {
                return translator.Localize("Cancel");
            }

            switch (itemOperation)
            {
                case MemoryStickItemOperation.WriteSyncData:
                    return translator.Localize("Settings.MemoryStick.Store");
                case MemoryStickItemOperation.ReadSyncData:
                    return translator.Localize("Settings.MemoryStick.Restore");
                case MemoryStickItemOperation.RestoreInstall:
                    return translator.Localize("Settings.MemoryStick.RestoreInstall");
                case MemoryStickItemOperation.BackupInstall:
                    return translator.Localize("Settings.MemoryStick.BackupInstall");
                // None, or any job without a label here, yields null.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Always throws; the converter only works for one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
