/*
 * Declares a notification callback delegate and three notification posting styles.
 */
namespace GNUstep.Foundation {
    public delegate void NSCallback (NSNotification notif);
    public enum NSPostingStyle { NSPostWhenIdle, NSPostASAP, NSPostNow }
}
