using System.Windows.Controls;

namespace EmailParserFrontendApp.Tabs
{
    /// <summary>
    /// Base of the type-specific parts of an editor (a source's or action's settings, a field's
    /// capture method). Created with Activator.CreateInstance, so it keeps a parameterless ctor.
    /// </summary>
    public class EpItemSubPanel : UserControl
    {
        public EpItemSubPanel()
        {
        }

        /// <summary>
        /// Called when the hosting tab or panel closes.
        /// </summary>
        public virtual void Closing()
        {
        }
    }
}
