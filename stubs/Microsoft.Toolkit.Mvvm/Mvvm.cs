// Stand-in for Microsoft.Toolkit.Mvvm (not served by the registry): only the members that the
// project calls, each handed on to the served CommunityToolkit.Mvvm.
using System;
using System.Windows.Input;

namespace Microsoft.Toolkit.Mvvm.DependencyInjection
{
    public sealed class Ioc
    {
        public static Ioc Default { get; } = new Ioc();

        /// <summary>
        /// Forwards to CommunityToolkit's Ioc.Default, so both names share one provider; in the
        /// real Microsoft.Toolkit.Mvvm this Ioc is a separate container.
        /// </summary>
        public void ConfigureServices(IServiceProvider serviceProvider)
            => CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.ConfigureServices(serviceProvider);

        public T GetRequiredService<T>() where T : class
            => CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<T>();
    }
}

namespace Microsoft.Toolkit.Mvvm.ComponentModel
{
    public abstract class ObservableObject : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
    }

    public abstract class ObservableRecipient : CommunityToolkit.Mvvm.ComponentModel.ObservableRecipient
    {
    }
}

namespace Microsoft.Toolkit.Mvvm.Input
{
    public sealed class RelayCommand<T> : ICommand
    {
        private readonly CommunityToolkit.Mvvm.Input.RelayCommand<T> _command;

        public RelayCommand(Action<T> execute)
        {
            _command = new CommunityToolkit.Mvvm.Input.RelayCommand<T>(execute);
        }

        public event EventHandler CanExecuteChanged
        {
            add => _command.CanExecuteChanged += value;
            remove => _command.CanExecuteChanged -= value;
        }

        public bool CanExecute(object parameter) => _command.CanExecute(parameter);

        public void Execute(object parameter) => _command.Execute(parameter);
    }
}
