using System.Windows;

namespace FinalRoulette;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
}
