using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace RoboTests
{
    /// <summary>
    /// Runs a view model's command when an element raises the named event, handing it the event
    /// arguments, or the bound Parameter where one is set:
    /// local:EventCommand.Event="SelectionChanged" local:EventCommand.Command="{Binding X}".
    /// </summary>
    public static class EventCommand
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
            "Command", typeof(ICommand), typeof(EventCommand));

        public static readonly DependencyProperty ParameterProperty = DependencyProperty.RegisterAttached(
            "Parameter", typeof(object), typeof(EventCommand));

        public static readonly DependencyProperty EventProperty = DependencyProperty.RegisterAttached(
            "Event", typeof(string), typeof(EventCommand), new PropertyMetadata(null, Attach));

        public static ICommand GetCommand(DependencyObject element) => (ICommand)element.GetValue(CommandProperty);
        public static void SetCommand(DependencyObject element, ICommand value) => element.SetValue(CommandProperty, value);
        public static object GetParameter(DependencyObject element) => element.GetValue(ParameterProperty);
        public static void SetParameter(DependencyObject element, object value) => element.SetValue(ParameterProperty, value);
        public static string GetEvent(DependencyObject element) => (string)element.GetValue(EventProperty);
        public static void SetEvent(DependencyObject element, string value) => element.SetValue(EventProperty, value);

        private static void Attach(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            EventInfo event_info = element.GetType().GetEvent((string)e.NewValue);
            MethodInfo raise = typeof(EventCommand).GetMethod(nameof(Raise), BindingFlags.NonPublic | BindingFlags.Static);
            Delegate handler = Delegate.CreateDelegate(event_info.EventHandlerType, element, raise);
            event_info.AddEventHandler(element, handler);
        }

        private static void Raise(DependencyObject element, object sender, EventArgs args)
        {
            ICommand command = GetCommand(element);
            object parameter = element.ReadLocalValue(ParameterProperty) == DependencyProperty.UnsetValue ? args : GetParameter(element);
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }
    }
}
