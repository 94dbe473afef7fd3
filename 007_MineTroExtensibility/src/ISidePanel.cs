/*
 * Handle returned by IApplicationContext.RegisterSidePanel; Activate is its only operation.
 */
namespace MineTro.Extensibility {
    public interface ISidePanel {
        void Activate();
    }
}
