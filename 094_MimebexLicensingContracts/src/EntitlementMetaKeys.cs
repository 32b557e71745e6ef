namespace Mimebex.Licensing.Contracts;

/// <summary>
/// Metadata keys the licensing service stores on an entitlement row for support
/// and debugging. These are informational breadcrumbs, separate from the signed
/// claims in <see cref="LicenseClaims"/>.
/// </summary>
public static class EntitlementMetaKeys
{
    /// <summary>
    /// Unprefixed, so the same key is shared by every source. The other keys carry a provider
    /// prefix so that different sources do not collide on one row.
    /// </summary>
    public const string Notes = "notes";

    /// <summary>
    /// Breadcrumbs recorded from a Clerk subscription.
    /// </summary>
    public static class Clerk
    {
        // Subscription identity (for refund / cancel / helpdesk lookup).
        public const string SubscriptionId = "clerk.subscription_id";
        /// <summary>
        /// One item within the subscription, distinct from the subscription id above.
        /// </summary>
        public const string SubscriptionItemId = "clerk.subscription_item_id";
        public const string PlanId = "clerk.plan_id";
        public const string PlanSlug = "clerk.plan_slug";
        /// <summary>
        /// Human-readable plan name (distinct from PlanSlug, which is the stable
        /// machine identifier).
        /// </summary>
        public const string PlanName = "clerk.plan_name";
        /// <summary>
        /// Clerk's own status string. It is unsigned and separate from the license.status claim.
        /// </summary>
        public const string Status = "clerk.status";

        /// <summary>
        /// Whether the subscription was a free trial — a diagnostic breadcrumb.
        /// </summary>
        public const string IsFreeTrial = "clerk.is_free_trial";
        /// <summary>
        /// Recorded as Clerk reported it; nothing here parses these period values.
        /// </summary>
        public const string PeriodStart = "clerk.period_start";
        public const string PeriodEnd = "clerk.period_end";
        public const string CanceledAt = "clerk.canceled_at";

        // End-buyer profile
        public const string UserId = "clerk.user_id";
        /// <summary>
        /// Profile breadcrumbs only. Verify matches the envelope's Email, never these keys.
        /// </summary>
        public const string UserName = "clerk.user_name";
        /// <summary>
        /// Renaming any of these strings orphans values already stored on existing rows under the
        /// old key.
        /// </summary>
        public const string UserEmail = "clerk.user_email";
    }

    /// <summary>
    /// Where a legacy entitlement row came from.
    /// </summary>
    public static class Legacy
    {
        /// <summary>
        /// How this row was granted.
        /// </summary>
        public const string GrantedVia = "legacy.granted_via";

        /// <summary>
        /// Date the row was granted.
        /// </summary>
        public const string GrantedDate = "legacy.granted_date";

        /// <summary>
        /// The legacy license category.
        /// </summary>
        public const string Category = "legacy.category";

        /// <summary>
        /// The legacy license key a converted row came from.
        /// </summary>
        public const string LicenseKey = "legacy.license_key";

        /// <summary>
        /// The record a converted row came from; blank when there was none.
        /// </summary>
        public const string Source = "legacy.source";
    }

    /// <summary>
    /// Details taken from Lemon Squeezy, so support can tie a license back to a
    /// customer without a second lookup.
    /// </summary>
    public static class LemonSqueezy
    {
        // ── Identifiers ──

        /// <summary>
        /// Which store — distinguishes a test-mode entitlement from a production
        /// one if two ever point at the same environment.
        /// </summary>
        public const string StoreId = "lemonsqueezy.store_id";

        /// <summary>
        /// The recurring subscription this row renews against.
        /// </summary>
        public const string SubscriptionId = "lemonsqueezy.subscription_id";

        /// <summary>
        /// The order a grant or seat claim was created under.
        /// </summary>
        public const string OrderId = "lemonsqueezy.order_id";

        /// <summary>
        /// The line within the order.
        /// </summary>
        public const string OrderItemId = "lemonsqueezy.order_item_id";

        /// <summary>
        /// The identifier. ProductName below is display text and can change without affecting
        /// lookups.
        /// </summary>
        public const string ProductId = "lemonsqueezy.product_id";

        public const string ProductName = "lemonsqueezy.product_name";

        /// <summary>Which price point of the product.</summary>
        public const string VariantId = "lemonsqueezy.variant_id";

        /// <summary>
        /// Display text for the variant; VariantId is the value to match on.
        /// </summary>
        public const string VariantName = "lemonsqueezy.variant_name";

        /// <summary>The Lemon Squeezy customer id.</summary>
        public const string CustomerId = "lemonsqueezy.customer_id";

        public const string CustomerName = "lemonsqueezy.customer_name";

        /// <summary>The buyer's Lemon Squeezy account email.</summary>
        public const string CustomerEmail = "lemonsqueezy.customer_email";

        // ── Lifecycle ──

        /// <summary>
        /// Lemon Squeezy's own status string (e.g. <c>"active"</c>, <c>"cancelled"</c>, <c>"past_due"</c>).
        /// </summary>
        public const string Status = "lemonsqueezy.status";
        /// <summary>
        /// The lifecycle keys are unsigned breadcrumbs. The consumer's expiry comes from the
        /// envelope's ExpiresAt, not from these.
        /// </summary>
        public const string RenewsAt = "lemonsqueezy.renews_at";
        public const string EndsAt = "lemonsqueezy.ends_at";
        public const string TrialEndsAt = "lemonsqueezy.trial_ends_at";

        // ── Payment ──

        public const string CardBrand = "lemonsqueezy.card_brand";
        /// <summary>
        /// Only the brand and the last four digits have keys here; there is no key for a full card
        /// number.
        /// </summary>
        public const string CardLastFour = "lemonsqueezy.card_last_four";

        /// <summary>The Lemon Squeezy customer portal URL, stored so support
        /// can hand it to a customer.</summary>
        public const string CustomerPortal = "lemonsqueezy.customer_portal";

        /// <summary>
        /// Whether the order was made in test mode.
        /// </summary>
        public const string TestMode = "lemonsqueezy.test_mode";
    }
}
