    using System;
    using System.Windows.Input;

namespace PageLift7.ViewModel
{
    /// <summary>
    /// A command that runs the action it is given. It can always run, so CanExecuteChanged is
    /// never raised.
    /// </summary>
    public class ViewModelCommandHandler : ICommand
    {
        private readonly Action _action;

        public ViewModelCommandHandler(Action action)
        {
            _action = action;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _action();
        }
    }
}
