/*
 * Shows a dialog for one headset id. A fixed table turns the id into a display name, and that name
 * fills the headset text block and builds the resource key of the drawing brush used as the
 * equalizer background. The id is also kept as a braced string in a public field, and the close
 * button just closes the window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace SonicStudio3
{
    /// <summary>
    /// Interaction logic for CorrectionImageWindow.xaml
    /// </summary>
    public partial class CorrectionImageWindow : AutoCloseDialog
    {
        /// <summary>
        /// Holds the id in its default string form wrapped in braces, set once in the constructor.
        /// </summary>
        public string NSDeviceId;

        private static string GetName(Guid nsDeviceId)
        {
            // An id not listed here gives null. Keys are lowercase because Guid.ToString() gives
            // the "D" format, lowercased before matching.
            string name;
            // The table is built again on each call, and its values are the exact names used to
            // build resource keys below.
            return new Dictionary<string, string>()
            {
                { "17140c6c-f3be-4829-a1bb-e27ed83f7776", "ASUS ROG Vulcan" },
                { "249f4246-f82f-4aa6-8eba-b5780c53613d", "HYPER X Cloud" },
                { "3674b153-c46d-47f0-a1ea-32e03079007a", "ASUS ROG Orion" },
                { "52e6b6e8-8183-4394-9014-299bacfc0619", "RAZER Kraken Pro" },
                { "6d9a5d72-333f-4ab7-b727-ec34cffced0d", "ASUS ROG Cerberus" },
                { "6e169c54-8cda-48d9-b7ef-89d2dd3e4331", "AUDIO Technica ATH M50x" },
                { "6f33f758-95f1-4bc4-9cd2-dbb80f7d0121", "SteelSeries Siberia 200" },
                { "908abdab-112a-48c2-afac-760927876ce6", "ASTRO A40 TR" },
                { "c52f2b37-45f8-4e62-b336-5f4ef6258800", "ASUS STRIX Pro" },
                { "ebdf534d-3f6b-4e80-9c12-5e461b57b1c9", "Sennheiser HD 558" }
            }.TryGetValue(nsDeviceId.ToString().ToLower(), out name) ? name : null;
        }

        public CorrectionImageWindow(Guid nsDeviceId, UIElement owner) : base(owner)
        {
            // Guid.ToString() gives the hyphenated form without braces, so the braces are added
            // here.
            this.NSDeviceId = "{" + nsDeviceId.ToString() + "}";
            this.InitializeComponent();

            string name = GetName(nsDeviceId);
            // An unknown id leaves the text block and the background as the XAML defines them.
            if (name != null)
            {
                HeadSetNameTextBlock.Text = name;
                // Spaces become underscores, so a name "A B" looks up
                // "CorrectionEqualizers_A_B_Brush"; a resource that is not a DrawingBrush gives
                // null through the as cast.
                CorrectionEqualizersBorder.Background = this.Resources["CorrectionEqualizers_" + name.Replace(' ', '_') + "_Brush"] as DrawingBrush;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
