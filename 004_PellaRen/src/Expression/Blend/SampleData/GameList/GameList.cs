using System;
using System.ComponentModel;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Expression.Blend.SampleData.GameList
{
    // To significantly reduce the sample data footprint in your production application, you can set
    // the DISABLE_SAMPLE_DATA conditional compilation constant and disable sample data at runtime.
    #if DISABLE_SAMPLE_DATA
    #else

    public class GameList : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private ItemCollection _Collection = new ItemCollection();
        
        public GameList()
        {
            try
            {
                Uri resourceUri = new Uri("/PellaRen;component/SampleData/GameList/GameList.xaml", UriKind.Relative);
                if (Application.GetResourceStream(resourceUri) != null)
                {
                    Application.LoadComponent(this, resourceUri);
                }
            }
            catch (Exception)
            {
            }	
        }

        public ItemCollection Collection
        {
            get
            {
                return this._Collection;
            }
        }
    }

    public class GameItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

		private string _GameName = string.Empty;
        private bool _GameLinked;

        public string GameName
        {
            get
            {
                return _GameName;
            }

            set
            {
                if (_GameName != value)
                {
                    _GameName = value;
                    OnPropertyChanged("GameName");
                }
            }
        }

        public bool GameLinked
        {
            get
            {
                return _GameLinked;
            }

            set
            {
                if (_GameLinked != value)
                {
                    _GameLinked = value;
                    OnPropertyChanged("GameLinked");
                }
            }
        }
	}

    public class ItemCollection : ObservableCollection<GameItem>
    { 
    }

    #endif
}
