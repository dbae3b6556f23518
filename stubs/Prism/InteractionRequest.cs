// Stand-in for Prism 6's interaction requests (Prism.Core and Prism.Wpf): the request, its notification,
// and the trigger and action that show a view in a modal window when the request is raised.
using System;
using System.Windows;
using Prism.Interactivity.InteractionRequest;

namespace Prism.Interactivity.InteractionRequest
{
    public interface INotification
    {
        string Title { get; set; }
    }

    public class Notification : INotification
    {
        public string Title { get; set; }
    }

    public class Confirmation : Notification
    {
        public bool Confirmed { get; set; }
    }

    public interface IInteractionRequestAware
    {
        INotification Notification { get; set; }

        Action FinishInteraction { get; set; }
    }

    public class InteractionRequestedEventArgs : EventArgs
    {
        public InteractionRequestedEventArgs(INotification context, Action callback)
        {
            Context = context;
            Callback = callback;
        }

        public INotification Context { get; }

        public Action Callback { get; }
    }

    public class InteractionRequest<T> where T : INotification
    {
        public event EventHandler<InteractionRequestedEventArgs> Raised;

        public void Raise(T context, Action<T> callback)
        {
            Raised?.Invoke(this, new InteractionRequestedEventArgs(context, () => callback?.Invoke(context)));
        }
    }

    public class InteractionRequestTrigger : System.Windows.Interactivity.EventTrigger
    {
        protected override string GetEventName() => "Raised";
    }
}

namespace Prism.Interactivity
{
    public class PopupWindowAction : System.Windows.Interactivity.TriggerAction
    {
        public FrameworkElement WindowContent { get; set; }

        protected override void Invoke(object parameter)
        {
            var args = (InteractionRequestedEventArgs)parameter;
            var window = new Window
            {
                Title = args.Context.Title,
                Content = WindowContent,
                Owner = Window.GetWindow(AssociatedObject),
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            // Only the content's DataContext is checked for IInteractionRequestAware, and a null
            // WindowContent throws here; Prism also checks the content itself and, without
            // content, shows a default notification or confirmation window.
            if (WindowContent.DataContext is IInteractionRequestAware aware)
            {
                aware.Notification = args.Context;
                aware.FinishInteraction = window.Close;
            }
            window.Closed += (s, e) =>
            {
                window.Content = null;
                args.Callback();
            };
            // This stub always shows the window modally, while Prism shows it modally only when
            // IsModal is set.
            window.ShowDialog();
        }
    }
}
