using System;
using System.Diagnostics;
using System.Windows.Input;

namespace WpfCommonInstaller.Infrastructure
{
    /// <summary>
    /// A command whose sole purpose is to 
    /// relay its functionality to other
    /// objects by invoking delegates. The
    /// default return value for the CanExecute
    /// method is 'true'.
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region Fields

        /// <summary>
        /// Unlike the generic version, a null execute is accepted here and throws only when Execute
        /// runs.
        /// </summary>
        readonly Action<object> _execute;
        readonly Predicate<object> _canExecute;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Create RelayCommand
        /// </summary>
        /// <param name="execute"></param>
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Create RelayCommand
        /// </summary>
        /// <param name="execute"></param>
        /// <param name="canExecute"></param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        #endregion // Constructors

        #region ICommand Members

       /// <summary>
       /// Re-evaluation rides on CommandManager.RequerySuggested, which WPF raises on input and
       /// focus changes. CommandManager holds these handlers weakly, so subscribers must keep their
       /// own reference.
       /// </summary>
       public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // A null predicate means the command can always execute.
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        #endregion // ICommand Members
    }

    /// <summary>
    /// A command whose sole purpose is to relay its functionality to 
    /// other objects by invoking delegates. The default return value for the CanExecute method is 'true'.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class RelayCommand<T> : ICommand
    {
        #region Fields

        readonly Action<T> _execute;
        readonly Predicate<T> _canExecute;

        #endregion //Fields

        #region Constructors

        /// <summary>
        /// Create RelayCommand
        /// </summary>
        /// <param name="execute"></param>
        /// <exception cref="ArgumentNullException">if execute argument is null </exception>
        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Create RelayCommand
        /// </summary>
        /// <param name="execute"></param>
        /// <param name="canExecute"></param>
        /// <exception cref="ArgumentNullException">if execute argument is null</exception>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            // A missing delegate fails at construction rather than on the first execute.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");    
            }
                
            _execute = execute;
            _canExecute = canExecute;
        }

        #endregion // Constructors

        #region ICommand Members

        ///<summary>
        ///Defines the method that determines whether the command can execute in its current state.
        ///</summary>
        ///<returns>
        ///true if this command can be executed; otherwise, false.
        ///</returns>
        ///<param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to null.</param>
        public bool CanExecute(object parameter)
        {
            // The parameter is cast to T. A parameter of another type throws, and so does null
            // when T is a non-nullable value type.
            return _canExecute == null || _canExecute((T)parameter);
        }

        ///<summary>
        ///Occurs when changes occur that affect whether or not the command should execute.
        ///</summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        ///<summary>
        ///Defines the method to be called when the command is invoked.
        ///</summary>
        ///<param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to null.</param>
        public void Execute(object parameter)
        {
            // Same cast rule as CanExecute, so the bound CommandParameter must match T.
            _execute((T)parameter);
        }

        #endregion // ICommand Members
    }
}
