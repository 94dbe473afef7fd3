namespace MineTro.Subscription
{
    /// <summary>
    /// Kind of subscription, as named by the sign-in service's "subscription-type" element.
    /// </summary>
    public enum SubscriptionType
    {
        free,
        annual,
        monthly,
        perpetual
    }
}
