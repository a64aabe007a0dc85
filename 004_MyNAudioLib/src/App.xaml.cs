using System.Windows;

namespace MyNAudioLib;

public partial class App : Application
{
}
