#pragma warning disable 1591

namespace Get_Flickr {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow, System.Windows.Markup.IComponentConnector {
        
        
        #line 324 "..\..\MainWindow.xaml"
        private System.Windows.Data.CollectionViewSource collectionViewSource;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
    }
}

#pragma warning restore 1591
