using System.Collections.Generic;
using System.Windows;
using MineTro.Search;

namespace MineTro.Find
{
	/// <summary>
    /// This class manages the find window
    /// </summary>
    public static class FindManager
    {
        static private FindWindow _findWindow;
        static private Dictionary<string, IFilter> _sources;
		static private CombinedNavigator _navigator;

        static FindManager()
        {
            _sources = new Dictionary<string, IFilter>();
			Navigator = new CombinedNavigator();
        }

     	/// <summary>
     	/// Gets the navigator.
     	/// </summary>
     	/// <value>The navigator.</value>
     	public static CombinedNavigator Navigator
    	{
    		get
    		{
    			return _navigator;
    		}
    		private set
    		{
    			_navigator = value;
    		}
    	}

        public static void ShowFindWindow(bool enableReplace)
        {
			if (_findWindow != null)
			{
			    if (!_findWindow.Activate())
			    {
					_findWindow.EnableReplace = enableReplace;
			        return;
			    }
			    else
			    {
			        _findWindow.EnableReplace = enableReplace;
					return;
				}
			}
			else
			{
				_findWindow = new FindWindow
				{
					Topmost = true,
					EnableReplace = enableReplace,
					Navigator = Navigator,
					Owner = Application.Current.MainWindow,
					Icon = Application.Current.MainWindow.Icon
				};
				UpdateFindWindowTargets();
			}
			_findWindow.Show();
            _findWindow.Closed += delegate { _findWindow = null; };
        } // func ShowFindWindow( enableReplace )

        static private void UpdateFindWindowTargets()
        {
            if (_findWindow != null)
            {
                _findWindow.Targets = CreateArrayOfTargets().ToArray();
            } // if
        } // func UpdateFindWindowTargets()

        static private List<SearchTarget> CreateArrayOfTargets()
        {
            List<SearchTarget> list = new List<SearchTarget>();
            foreach ( var src in _sources )
            {
                // Skip null's
                if (src.Value == null)
                {
                    continue;
                } // if
                // Add to list
                list.Add( new SearchTarget( src.Key, src.Value ) );
            } // foreach
            return list;
        } // func CreateArrayOfTargets()

        public static void Register(string key, IFilter filter)
        {
            // check if the source is already registered, in which case we update it (if needed)
            if (_sources.ContainsKey(key))
            {
                if (_sources[key] == filter)
                {
                    return;
                } // if
                else
                {
                    _sources[key] = filter;
                } // else
            } // if
            else
            {
                _sources[key] = filter;
            } // else

            UpdateFindWindowTargets();
        } // func Register( key, filter ) 

        public static void Unregister(string key)
        {
            _sources.Remove( key );
            UpdateFindWindowTargets();
        } // func Unregister( key )
    } // class FindManager
} // namespace MineTro.Find
