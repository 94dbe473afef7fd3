/*
 * Defines a ribbon tab that can be activated and filled with bars; tabs are handed to
 * IApplicationContext.AddRibbonTab.
 */
namespace MineTro.Extensibility {
    public interface IRibbonTab {
        void Activate();
        void AddRibbonBar(IRibbonBar bar);
    }
}
