using System.Windows;

namespace AssinaturaDeEmailNET4
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
