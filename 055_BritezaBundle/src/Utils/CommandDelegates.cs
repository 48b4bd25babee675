namespace Briteza.Bundle.Utils
{
    public delegate void CommandOnExecute(object parameter);

    public delegate bool CommandOnCanExecute(object parameter);
}
