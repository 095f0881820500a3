/*
 * WPF code-behind for a panel derived from EpItemSubPanel; its only logic loads its XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace EmailParserFrontendApp.Tabs.Actions
{
    /// <summary>
    /// Interaction logic for ActionMoveEmailPanel.xaml
    /// </summary>
    public partial class ActionMoveEmailPanel : EpItemSubPanel
    {
        public ActionMoveEmailPanel()
        {
            // Named XAML controls stay null until InitializeComponent runs, so keep further
            // constructor code after it.
            InitializeComponent();
        }
    }
}
