/*
 * Builds the splash window, loading its XAML layout through InitializeComponent.
 */
using System.Windows;

namespace MiraRo
{
    public partial class Splash : Window
    {
        public Splash()
        {
            InitializeComponent();
        }
    }
}
