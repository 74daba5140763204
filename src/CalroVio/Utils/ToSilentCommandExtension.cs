/*
 * Same as ToCommandExtension but without vibration: it turns a bound Action or Action<object> into
 * a plain Command and passes other values through unchanged.
 */
using System.Globalization;
using Microsoft.Maui.Controls;
using System;
using Microsoft.Maui.Controls.Xaml;
using Services;

namespace Utils
{
    class ToSilentCommandExtension
        : IValueConverter, IMarkupExtension
    {

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A parameterless Action is wrapped so that the command parameter is dropped.
            if (value is Action action)
                return GetCommand(obj => action());
            if (value is Action<object> actionObject)
                return GetCommand(actionObject);
            return value;
        }

        private Command GetCommand(Action<object> action)
        {
            return new Command(arg =>
            {
                action(arg);
            });
        }

        /// <summary>
        /// Only source-to-view conversion is supported, so this must be used in one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
