/*
 * Runs a bound ICommand when its behaviors trigger fires on a FrameworkElement, and can keep that
 * element's IsEnabled in step with the command's CanExecute. Attachment, the command's
 * CanExecuteChanged event and changes to Command, CommandParameter, MustToggleIsEnabled or either
 * override all lead to UpdateState. Invoke and UpdateState resolve the parameter the same way, so
 * the value checked for enabling is the one passed to Execute, unless the trigger's own parameter
 * is used instead.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Shell {
    internal sealed class CommandTriggerAction : TriggerAction<FrameworkElement> {
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(CommandTriggerAction), new PropertyMetadata(null,
                delegate(DependencyObject d, DependencyPropertyChangedEventArgs e) {
                    CommandTriggerAction action = d as CommandTriggerAction;
                    if (action == null) return;
                    // Changes made before attachment are skipped here; OnAttached calls
                    // UpdateState later, so the value still takes effect.
                    if (action.AssociatedObject == null)
                        return;
                    action.UpdateState();
                }));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(CommandTriggerAction),
                new PropertyMetadata(null, delegate(DependencyObject d, DependencyPropertyChangedEventArgs e) {
                    OnCommandChanged(d as CommandTriggerAction, e);
                }));

        public static readonly DependencyProperty MustToggleIsEnabledProperty =
            DependencyProperty.Register("MustToggleIsEnabled", typeof(bool), typeof(CommandTriggerAction),
                new PropertyMetadata(false, delegate(DependencyObject d, DependencyPropertyChangedEventArgs e) {
                    CommandTriggerAction action = d as CommandTriggerAction;
                    if (action == null) return;
                    if (action.AssociatedObject == null)
                        return;
                    action.UpdateState();
                }));

        /// <summary>
        /// When true, Invoke falls back to the trigger's own argument if no command parameter
        /// resolves.
        /// </summary>
        private bool _usesTriggerParameter;

        /// <summary>
        /// Wins over CommandParameter whenever it is non-null; set through
        /// SetCommandParameterOverride.
        /// </summary>
        private object _commandParameterOverride;

        /// <summary>
        /// Null lets MustToggleIsEnabled decide; once SetEnabledOverride has run, this value
        /// decides instead.
        /// </summary>
        private bool? _enabledOverride;

        public ICommand Command {
            get { return (ICommand)GetValue(CommandProperty); }
            set {
                SetValue(CommandProperty, value);
            }
        }

        public object CommandParameter {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public bool MustToggleIsEnabled {
            get { return (bool)GetValue(MustToggleIsEnabledProperty); }
            set { SetValue(MustToggleIsEnabledProperty, value); }
        }

        public bool UsesTriggerParameter() {
            return _usesTriggerParameter;
        }

        public void SetUsesTriggerParameter(bool value) {
            _usesTriggerParameter = value;
        }

        /// <summary>
        /// Runs the command by hand; the trigger argument is null, so UsesTriggerParameter adds
        /// nothing on this path.
        /// </summary>
        public void ExecuteCommand() {
            Invoke(null);
        }

        protected override void Invoke(object parameter) {
            // A disabled element blocks execution, which includes the case where UpdateState
            // disabled it because CanExecute was false.
            if (IsAssociatedElementDisabled()) return;

            ICommand command = CurrentCommand;
            object commandParameter = ResolveCommandParameter();
            // Example: with no override, CommandParameter null and UsesTriggerParameter true, the
            // trigger's event argument becomes the parameter; a non-null resolved parameter always
            // takes precedence over it.
            if (commandParameter == null) {
                if (UsesTriggerParameter())
                    commandParameter = parameter;
            }

            if (command != null && command.CanExecute(commandParameter))
                command.Execute(commandParameter);
        }

        private static void OnCommandChanged(CommandTriggerAction? action, DependencyPropertyChangedEventArgs e) {
            if (action == null) return;

            // Unsubscribing the old command first means only the current command can re-run
            // UpdateState on this action.
            if (e.OldValue != null)
                ((ICommand)e.OldValue).CanExecuteChanged -= action.OnCanExecuteChanged;

            ICommand newCommand = (ICommand)e.NewValue;
            if (newCommand != null)
                newCommand.CanExecuteChanged += action.OnCanExecuteChanged;

            // Refreshes IsEnabled at once, since the new command's CanExecute may differ and no
            // CanExecuteChanged has fired yet.
            action.UpdateState();
        }

        private bool IsAssociatedElementDisabled() {
            FrameworkElement element =
                GetAssociatedElement();
            // Returns false when nothing is attached, so a missing element by itself does not
            // block Invoke.
            return element is { IsEnabled: false };
        }

        private void UpdateState() {
            FrameworkElement element = GetAssociatedElement();
            if (element == null) return;
            ICommand command = CurrentCommand;
            // When management is off or the command is null, IsEnabled keeps whatever value it
            // last had.
            if (ShouldManageIsEnabled()) {
                if (command != null) element.IsEnabled = command.CanExecute(ResolveCommandParameter());
            }
        }

        private void OnCanExecuteChanged(object? sender, EventArgs e) {
            UpdateState();
        }

        public object ResolveCommandParameter() {
            // With ??, a null override falls through to CommandParameter, so the override cannot
            // force a null parameter.
            return _commandParameterOverride ?? CommandParameter;
        }

        public void SetCommandParameterOverride(object value) {
            _commandParameterOverride = value;
            // Re-evaluates IsEnabled right away because this field has no dependency property
            // callback to do it.
            UpdateState();
        }

        public bool ShouldManageIsEnabled() {
            return _enabledOverride ?? MustToggleIsEnabled;
        }

        public void SetEnabledOverride(bool value) {
            _enabledOverride = value;
            UpdateState();
        }

        protected override void OnAttached() {
            base.OnAttached();
            // Applies Command and parameter values set before attachment, whose callbacks returned
            // early.
            UpdateState();
        }

        private FrameworkElement? GetAssociatedElement() {
            return AssociatedObject;
        }

        private ICommand CurrentCommand => Command;
    }
}
