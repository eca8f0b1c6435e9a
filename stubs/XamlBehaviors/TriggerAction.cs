// Stand-in for Microsoft.Xaml.Behaviors.Wpf (not served by the registry): the TriggerAction<T>
// members that 004_Shell's CommandTriggerAction uses. An action is attached to one element, and
// its trigger calls Invoke with the trigger's argument.
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class TriggerAction<T> : DependencyObject where T : DependencyObject
    {
        /// <summary>The element the action is attached to, or null while detached.</summary>
        protected T AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject)
                return;
            if (AssociatedObject != null)
                throw new InvalidOperationException("The action is already attached to another element.");
            AssociatedObject = (T)dependencyObject;
            OnAttached();
        }

        /// <summary>Runs the action; what a trigger calls when it fires.</summary>
        public void CallInvoke(object parameter)
        {
            if (AssociatedObject != null)
                Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);

        protected virtual void OnAttached()
        {
        }
    }
}
