// Stand-in for System.Windows.Interactivity (the Blend SDK), which no registry here serves:
// Interaction.Triggers, EventTrigger and InvokeCommandAction, so that views run commands on their events.
// Triggers and actions take the DataContext of the element they are attached to, so their bindings
// resolve against its view model.
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]

namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection(obj);
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }

    public class TriggerCollection : Collection<EventTrigger>
    {
        private readonly DependencyObject associatedObject;

        internal TriggerCollection(DependencyObject associatedObject)
        {
            this.associatedObject = associatedObject;
        }

        /// <summary>
        /// Removal is not overridden, so a trigger taken out of the collection stays hooked to its
        /// event; the library detaches it.
        /// </summary>
        protected override void InsertItem(int index, EventTrigger item)
        {
            base.InsertItem(index, item);
            item.Attach(associatedObject);
        }
    }

    public class TriggerActionCollection : Collection<TriggerAction>
    {
        private readonly EventTrigger trigger;

        internal TriggerActionCollection(EventTrigger trigger)
        {
            this.trigger = trigger;
        }

        protected override void InsertItem(int index, TriggerAction item)
        {
            base.InsertItem(index, item);
            item.Trigger = trigger;
            item.SetBinding(FrameworkElement.DataContextProperty, new Binding(nameof(FrameworkElement.DataContext)) { Source = trigger });
        }
    }

    /// <summary>
    /// The library's triggers are not FrameworkElements, but this one is, so it can hold a
    /// DataContext bound to its element's.
    /// </summary>
    [ContentProperty(nameof(Actions))]
    public class EventTrigger : FrameworkElement
    {
        public static readonly DependencyProperty SourceObjectProperty = DependencyProperty.Register(
            nameof(SourceObject), typeof(object), typeof(EventTrigger), new PropertyMetadata((d, e) => ((EventTrigger)d).HookEvent()));

        private string eventName = "Loaded";
        private object source;
        private EventInfo sourceEvent;
        private Delegate handler;

        public EventTrigger()
        {
            Actions = new TriggerActionCollection(this);
        }

        public TriggerActionCollection Actions { get; }

        // XAML adds a trigger to its collection before it sets the trigger's attributes: hook again when they change.
        public string EventName
        {
            get { return eventName; }
            set
            {
                eventName = value;
                HookEvent();
            }
        }

        public object SourceObject
        {
            get { return GetValue(SourceObjectProperty); }
            set { SetValue(SourceObjectProperty, value); }
        }

        internal DependencyObject AssociatedObject { get; private set; }

        protected virtual string GetEventName() => EventName;

        internal void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = associatedObject;
            SetBinding(DataContextProperty, new Binding(nameof(DataContext)) { Source = associatedObject });
            HookEvent();
        }

        private void HookEvent()
        {
            sourceEvent?.RemoveEventHandler(source, handler);
            source = SourceObject ?? AssociatedObject;
            sourceEvent = source?.GetType().GetEvent(GetEventName());
            if (sourceEvent != null)
            {
                var onEvent = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);
                handler = Delegate.CreateDelegate(sourceEvent.EventHandlerType, this, onEvent);
                sourceEvent.AddEventHandler(source, handler);
            }
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            foreach (var action in Actions)
            {
                action.Invoke(eventArgs);
            }
        }
    }

    public abstract class TriggerAction : FrameworkElement
    {
        internal EventTrigger Trigger { get; set; }

        protected DependencyObject AssociatedObject => Trigger?.AssociatedObject;

        protected internal abstract void Invoke(object parameter);
    }

    public class InvokeCommandAction : TriggerAction
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected internal override void Invoke(object parameter)
        {
            // The library's action has a CommandParameter that goes to CanExecute and Execute;
            // this one always passes null and ignores the event arguments.
            if (Command?.CanExecute(null) == true)
            {
                Command.Execute(null);
            }
        }
    }
}
