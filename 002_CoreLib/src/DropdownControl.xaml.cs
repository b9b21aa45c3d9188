/*
 * WPF user control whose constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace CoreLib {
	public partial class DropdownControl : UserControl{
		public DropdownControl() {
			InitializeComponent();
		}
	}
}
