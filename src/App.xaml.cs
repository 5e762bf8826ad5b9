using System.Windows;

namespace ObveNor
{
    public partial class App : Application
    {
    }
}
