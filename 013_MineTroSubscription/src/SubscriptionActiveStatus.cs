namespace MineTro.Subscription
{
    /// <summary>
    /// State of a subscription, as named by the sign-in service's "subscription-active-status" element.
    /// </summary>
    public enum SubscriptionActiveStatus
    {
        active,
        inactive
    }
}
