using System.Windows;

namespace PageLift7
{
    /// <summary>
    /// Interaction logic for App.xaml: starting the program opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
