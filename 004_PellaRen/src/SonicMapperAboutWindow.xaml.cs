namespace PellaRen
{
    /// <summary>
    /// Interaction logic for SonicMapperAboutWindow.xaml
    /// </summary>
    public partial class SonicMapperAboutWindow : System.Windows.Window
    {
        public SonicMapperAboutWindow()
        {
            this.InitializeComponent();
        }

        private void WindowLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.TextBlock textBlock = new System.Windows.Controls.TextBlock();
            // Margin order is left, top, right, bottom: 10 on each side, 20 above and 30 below.
            textBlock.Margin = new System.Windows.Thickness(10.0f, 20.0f, 10.0f, 30.0f);

            System.Windows.Documents.Run runCopyright = new System.Windows.Documents.Run("(C) 2013, BRIVERIATeKcomputer.Inc");
            System.Windows.Documents.Run runWebSite = new System.Windows.Documents.Run("www.vendor.example");
            System.Windows.Documents.Run runVersion = new System.Windows.Documents.Run("Sonic Radar v1.2.4");
            System.Windows.Documents.Run runDirectX = new System.Windows.Documents.Run("DirectX 9, DirectX 10, DirectX 11");
            System.Windows.Documents.Run runOpenGL = new System.Windows.Documents.Run("OpenGL");

            // The handler is needed because a Hyperlink outside a navigation host does not open
            // its NavigateUri by itself.
            System.Windows.Documents.Hyperlink hl = new System.Windows.Documents.Hyperlink(runWebSite);
            hl.RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(RunWebSite);
            hl.NavigateUri = new System.Uri("http://www.vendor.example");

            textBlock.Inlines.Add(runVersion);
            textBlock.Inlines.Add(System.Environment.NewLine);
            textBlock.Inlines.Add(runDirectX);
            textBlock.Inlines.Add(System.Environment.NewLine);
            textBlock.Inlines.Add(runOpenGL);
            textBlock.Inlines.Add(System.Environment.NewLine);
            textBlock.Inlines.Add(runCopyright);
            textBlock.Inlines.Add(System.Environment.NewLine);
            textBlock.Inlines.Add(hl);
            PanelAboutInfo.Children.Add(textBlock);
        }

        private void _minimize_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void _close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void Header_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void RunWebSite(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                // The address is handed to the shell to open; any exception is shown to the user
                // instead of being thrown.
                System.Diagnostics.Process.Start("http://www.vendor.example");
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("Error: " + ex.Message);
            }
        }
    }
}
