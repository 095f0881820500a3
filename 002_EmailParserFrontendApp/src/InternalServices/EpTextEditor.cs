using ICSharpCode.AvalonEdit;
using System;
using System.Windows;
using System.Windows.Media;

namespace EmailParserFrontendApp.InternalServices
{
    /// <summary>
    /// Code editor for the C# scripts of filters and script fields. The editor's Text is not
    /// bindable, so the Code property carries the script both ways between the item and the editor.
    /// </summary>
    public class EpTextEditor : TextEditor
    {
        public static readonly DependencyProperty CodeProperty =
            DependencyProperty.Register("Code", typeof(string), typeof(EpTextEditor),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnCodeChanged));

        /// <summary>
        /// Set while Text is being written from Code, so that write is not copied back.
        /// </summary>
        private bool updating_text;

        public EpTextEditor()
        {
            FontFamily = new FontFamily("Consolas");
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(1);
            TextChanged += EpTextEditor_TextChanged;
        }

        public string Code
        {
            get { return (string)GetValue(CodeProperty); }
            set { SetValue(CodeProperty, value); }
        }

        private static void OnCodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (EpTextEditor)d;
            string code = (e.NewValue as string) ?? "";
            if (editor.Text != code)
            {
                editor.updating_text = true;
                editor.Text = code;
                editor.updating_text = false;
            }
        }

        private void EpTextEditor_TextChanged(object sender, EventArgs e)
        {
            if (!updating_text)
            {
                Code = Text;
            }
        }
    }
}
