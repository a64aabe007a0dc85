using System.Windows;

namespace MyNAudioLib;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        // Builds the controls declared in MainWindow.xaml, whose grid is empty.
        InitializeComponent();
    }
}
