using System.Windows;
using System.Windows.Controls;

namespace CoreLib.Threading
{
	public partial class ThreadOutput : UserControl
	{
	}
}
