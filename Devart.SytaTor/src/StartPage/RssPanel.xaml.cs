/*
 * Code-behind for the RSS panel, whose button click collapses the whole panel.
 */
using System.Windows;
using System.Windows.Controls;

namespace Devart.SytaTor.StartPage
{
    /// <summary>
    /// Interaction logic for RssPanel.xaml
    /// </summary>
    public partial class RssPanel : UserControl
    {
        public RssPanel()
        {
            InitializeComponent();
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            // Sets the UserControl's own Visibility, so the panel collapses and gives up its
            // layout space.
            Visibility = Visibility.Collapsed;
        }

    }
}
