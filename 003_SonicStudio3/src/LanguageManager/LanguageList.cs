using LanguageManagerCOMLib;
using System.Collections.ObjectModel;

namespace LanguageManager
{
    /// <summary>
    /// This is the ItemSource of LanguageComboBox.
    /// </summary>
    public class LanguageList : ObservableCollection<Language>
    {
    }
}
