/*
 * Sends search-result navigation to registered navigators, asking each in registration order
 * whether it accepts a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MineTro.Search
{
    public class CombinedNavigator : ISearchResultNavigator
    {
        List<ISearchResultNavigator> cNavigators = new List<ISearchResultNavigator>();

        public void Register(ISearchResultNavigator navigator)
        {
            if (!this.cNavigators.Contains(navigator))
                this.cNavigators.Add(navigator);
        }

        public void Unregister(ISearchResultNavigator navigator)
        {
            if (this.cNavigators.Contains(navigator))
                this.cNavigators.Remove(navigator);
        }
        #region ISearchResultNavigator Members

        /// <summary>
        /// Stops at the first navigator that accepts; with none registered the result is false.
        /// </summary>
        public bool CanNavigateTo(SearchResultDescriptor obj)
        {
            foreach (ISearchResultNavigator d in this.cNavigators)
                if (d.CanNavigateTo(obj))
                    return true;
            return false;
        }

        /// <summary>
        /// Every accepting navigator is invoked, not just the first, so two accepting navigators
        /// both navigate; if none accepts, nothing happens.
        /// </summary>
        public void NavigateTo(SearchResultDescriptor obj)
        {
            foreach (ISearchResultNavigator d in this.cNavigators)
            {
                if (d.CanNavigateTo(obj))
                    d.NavigateTo(obj);
            }
        }

        #endregion
    }
}
