/*
 * Lets the user choose which games are linked to one preset. On load, each game in the manager
 * becomes a list item, checked when its PresetID equals the preset's ID. Unchecking a box unlinks
 * matching games at once. OK and Apply link the games of all checked items; OK also closes the
 * window. Cancel only closes, so unlinks made by unchecking stay in place.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace PellaRen
{
    /// <summary>
    /// Interaction logic for PresetLinkWindow.xaml
    /// </summary>
    public partial class PresetLinkWindow : Window
    {
        private GamesManager gameManager;
        private Preset preset;

        public PresetLinkWindow()
        {
            // The parameterless constructor sets a fixed header, "Default Preset", and leaves the
            // fields unset.
            string presetName = "Default";

            InitializeComponent();
            GamesFor.Header = presetName + " Preset";
        }

        public PresetLinkWindow(Preset preset, GamesManager gameManager)
        {
            this.preset = preset;
            this.gameManager = gameManager;
            InitializeComponent();
            // preset.Name is used as a resource key, so the header shows the resource stored under
            // that key and follows later changes to it.
            GamesFor.SetResourceReference(HeaderedContentControl.HeaderProperty, preset.Name);
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {            
            // WindowLoaded reads gameManager and preset, so the window must be built with the
            // two-argument constructor.
            Expression.Blend.SampleData.GameList.GameList gameList = new Expression.Blend.SampleData.GameList.GameList();

            gameList.Collection.Clear();
            GamesListBox.ItemsSource = null;

            foreach (Game game in gameManager.ListOfGame)
            {
                Expression.Blend.SampleData.GameList.GameItem gameItem = new Expression.Blend.SampleData.GameList.GameItem();
                gameItem.GameName = game.Name;
                // With preset ID 3, a game with PresetID 3 starts checked and one with PresetID -1
                // or 5 starts unchecked.
                if (game.PresetID == preset.ID)
                {
                    gameItem.GameLinked = true;
                }
                else
                {
                    gameItem.GameLinked = false;
                }

                gameList.Collection.Add(gameItem);
            }
            GamesListBox.ItemsSource = gameList.Collection;
        }

        private void Button_OK(object sender, RoutedEventArgs e)
        {
            SaveLinks();
            Close();
        }

        private void Button_Apply(object sender, RoutedEventArgs e)
        {
            SaveLinks();
        }

        private void Button_Cancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox gameCheckbox = (CheckBox)sender;
            // Each row's DataContext is the item built in WindowLoaded for that game.
            Expression.Blend.SampleData.GameList.GameItem gameContext = (Expression.Blend.SampleData.GameList.GameItem)gameCheckbox.DataContext;

            foreach(Game game in gameManager.ListOfGame)
            {
                // Matching is by name, so all games with this name linked to this preset are
                // unlinked. A link to another preset is kept.
                if(gameContext.GameName == game.Name && game.PresetID == preset.ID)
                {
                    game.PresetID = -1;
                }
            }
        }
        private void SaveLinks()
        {
            // Matching is by name, so every game sharing a checked item's name is linked,
            // including games linked to another preset. Unchecked items are skipped here.
            foreach (Expression.Blend.SampleData.GameList.GameItem gameItemContext in GamesListBox.ItemsSource)
            {
                foreach (Game game in gameManager.ListOfGame)
                {
                    if (gameItemContext.GameName == game.Name && gameItemContext.GameLinked == true)
                    {
                        game.PresetID = preset.ID;
                    }
                }
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the borderless window be dragged by its header.
            DragMove();
        }
    }
}
