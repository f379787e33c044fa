// Stand-in for Stylet's window manager and Action markup extension (Stylet can't be had here): the WPF part.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace Stylet
{
    public interface IWindowManager
    {
        bool? ShowDialog(object viewModel);
    }

    public class WindowManager : IWindowManager
    {
        /// <summary>
        /// Shows the view named after the view model (XxxViewModel → XxxView, in the view model's assembly) modally.
        /// </summary>
        public bool? ShowDialog(object viewModel)
        {
            var vmType = viewModel.GetType();
            var viewName = vmType.FullName.Substring(0, vmType.FullName.Length - "Model".Length);
            var window = (Window)Activator.CreateInstance(vmType.Assembly.GetType(viewName, true));
            window.DataContext = viewModel;
            if (viewModel is Screen screen)
            {
                screen.View = window;
                window.Loaded += (s, e) => screen.ViewLoaded();
                window.Closing += (s, e) => e.Cancel = !screen.CanCloseAsync().Result;
                window.Closed += (s, e) => ((IScreen)screen).Close();
            }
            return window.ShowDialog();
        }
    }

    /// <summary>
    /// {s:Action Method}: on a Command, a command that calls Method on the element's DataContext; on an event,
    /// a handler that does the same.
    /// </summary>
    public class ActionExtension : MarkupExtension
    {
        public string Method { get; set; }

        public ActionExtension(string method)
        {
            Method = method;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
            var action = new ActionCommand((FrameworkElement)target.TargetObject, Method);
            if (target.TargetProperty is EventInfo evt)
                return Delegate.CreateDelegate(evt.EventHandlerType, action, typeof(ActionCommand).GetMethod(nameof(ActionCommand.OnEvent)));
            return action;
        }

        class ActionCommand : ICommand
        {
            readonly FrameworkElement _element;
            readonly string _method;

            public ActionCommand(FrameworkElement element, string method)
            {
                _element = element;
                _method = method;
            }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
            {
                var viewModel = _element.DataContext;
                viewModel.GetType().GetMethod(_method).Invoke(viewModel, null);
            }

            public void OnEvent(object sender, EventArgs e) => Execute(null);
        }
    }
}
