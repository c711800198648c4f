// Stand-in for MahApps.Metro (not served by NuGet): only the members 006_RoboTests uses.
// A MetroWindow registered through DialogParticipation.Register shows a dialog as the top layer
// over its content; the coordinator finds the window by the registered context.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Unlike MahApps, whose template holds the dialog layers so Content stays as it was set, this
    /// stub wraps the content in the Layers grid, so Content reads back as that grid.
    /// </summary>
    public class MetroWindow : Window
    {
        internal readonly Grid Layers = new Grid();
        internal readonly List<Dialogs.BaseMetroDialog> Dialogs = new List<Dialogs.BaseMetroDialog>();

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (newContent == Layers)
                return;
            Layers.Children.Clear();
            if (newContent is UIElement element)
                Layers.Children.Add(element);
            Content = Layers;
        }
    }

    public class TimePickerBaseSelectionChangedEventArgs<T> : RoutedEventArgs
    {
        public TimePickerBaseSelectionChangedEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {
        }
    }

    /// <summary>
    /// Unlike MahApps, where TimePicker derives from TimePickerBase, a Control, this stub is a
    /// TextBox whose typed text becomes SelectedTime only when it loses focus.
    /// </summary>
    public class TimePicker : TextBox
    {
        public static readonly RoutedEvent SelectedTimeChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SelectedTimeChanged), RoutingStrategy.Direct, typeof(EventHandler<TimePickerBaseSelectionChangedEventArgs<TimeSpan?>>), typeof(TimePicker));

        public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.Register(
            nameof(SelectedTime), typeof(TimeSpan?), typeof(TimePicker), new PropertyMetadata(null, (d, e) =>
            {
                var picker = (TimePicker)d;
                picker.Text = ((TimeSpan?)e.NewValue)?.ToString(@"hh\:mm", picker.Culture) ?? "";
                picker.RaiseEvent(new TimePickerBaseSelectionChangedEventArgs<TimeSpan?>(SelectedTimeChangedEvent));
            }));

        public TimePicker()
        {
            LostFocus += (s, e) => { if (TimeSpan.TryParse(Text, Culture, out TimeSpan time)) SelectedTime = time; };
        }

        public event EventHandler<TimePickerBaseSelectionChangedEventArgs<TimeSpan?>> SelectedTimeChanged
        {
            add => AddHandler(SelectedTimeChangedEvent, value);
            remove => RemoveHandler(SelectedTimeChangedEvent, value);
        }

        public TimeSpan? SelectedTime
        {
            get => (TimeSpan?)GetValue(SelectedTimeProperty);
            set => SetValue(SelectedTimeProperty, value);
        }

        public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    public abstract class BaseMetroDialog : ContentControl
    {
        private readonly TaskCompletionSource<bool> unloaded = new TaskCompletionSource<bool>();

        protected BaseMetroDialog()
        {
            Unloaded += (s, e) => unloaded.TrySetResult(true);
        }

        public Task WaitUntilUnloadedAsync() => unloaded.Task;
    }

    public class CustomDialog : BaseMetroDialog
    {
    }

    public static class DialogParticipation
    {
        internal static readonly Dictionary<object, MetroWindow> Windows = new Dictionary<object, MetroWindow>();

        public static readonly DependencyProperty RegisterProperty = DependencyProperty.RegisterAttached(
            "Register", typeof(object), typeof(DialogParticipation), new PropertyMetadata(null, (d, e) =>
            {
                if (e.NewValue != null)
                    Windows[e.NewValue] = Window.GetWindow(d) as MetroWindow ?? d as MetroWindow;
            }));

        public static void SetRegister(DependencyObject element, object context) => element.SetValue(RegisterProperty, context);

        public static object GetRegister(DependencyObject element) => element.GetValue(RegisterProperty);
    }

    public interface IDialogCoordinator
    {
        Task ShowMetroDialogAsync(object context, BaseMetroDialog dialog);
        Task HideMetroDialogAsync(object context, BaseMetroDialog dialog);
        Task<TDialog> GetCurrentDialogAsync<TDialog>(object context) where TDialog : BaseMetroDialog;
    }

    public class DialogCoordinator : IDialogCoordinator
    {
        public static readonly IDialogCoordinator Instance = new DialogCoordinator();

        private static MetroWindow Host(object context) =>
            DialogParticipation.Windows.TryGetValue(context, out MetroWindow window) ? window
                : throw new InvalidOperationException("Context is not registered with DialogParticipation.Register.");

        /// <summary>
        /// Unlike MahApps, which waits for the dialog's show animation, this stub adds the dialog
        /// to the grid and returns a task that has already completed.
        /// </summary>
        public Task ShowMetroDialogAsync(object context, BaseMetroDialog dialog) => Application.Current.Dispatcher.Invoke(() =>
        {
            MetroWindow window = Host(context);
            window.Dialogs.Add(dialog);
            window.Layers.Children.Add(dialog);
            return Task.CompletedTask;
        });

        /// <summary>
        /// The dialog leaves the grid at once and the task has already completed, while MahApps
        /// waits for the hide animation first.
        /// </summary>
        public Task HideMetroDialogAsync(object context, BaseMetroDialog dialog) => Application.Current.Dispatcher.Invoke(() =>
        {
            MetroWindow window = Host(context);
            window.Dialogs.Remove(dialog);
            window.Layers.Children.Remove(dialog);
            return Task.CompletedTask;
        });

        public Task<TDialog> GetCurrentDialogAsync<TDialog>(object context) where TDialog : BaseMetroDialog =>
            Application.Current.Dispatcher.Invoke(() => Task.FromResult(Host(context).Dialogs.OfType<TDialog>().LastOrDefault()));
    }
}
