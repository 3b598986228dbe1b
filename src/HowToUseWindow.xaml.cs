/*
 * Shows the usage help window, built from its XAML markup.
 */
using System.Windows;

namespace AutoFillApp
{
    public partial class HowToUseWindow : Window
    {
        public HowToUseWindow()
        {
            InitializeComponent();
        }
    }
}
