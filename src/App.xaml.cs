using System.Windows;

namespace Quavelin;

public partial class App : Application
{
}
