using System.Windows;
using System.Windows.Controls;

using System.Runtime.CompilerServices;

namespace WebBrowserControlSample
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : System.Windows.Application
    {
    }
}
