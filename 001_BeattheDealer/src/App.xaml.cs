using System.Windows;

namespace BeattheDealer;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
}
