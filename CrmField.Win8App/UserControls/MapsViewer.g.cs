namespace CrmField.Win8App.UserControls
{
    partial class MapsViewer : global::Windows.UI.Xaml.Controls.UserControl
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks", "4.0.0.0")]
        private global::Bing.Maps.Map map;

        /// <summary>
        /// Builds what MapsViewer.xaml declares: a Bing.Maps.Map named map as the control's content.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            this.map = new global::Bing.Maps.Map();
            this.Content = this.map;
        }
    }
}
