using System.Windows;

namespace BlackjackGame;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
}
