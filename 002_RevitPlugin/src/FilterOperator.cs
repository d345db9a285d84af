/*
 * Declares seven filter operators for equality, containment, ordering and prefix matching.
 */
namespace RevitPlugin
{
    /// <summary>
    /// Filter operatorlar
    /// </summary>
    public enum FilterOperator
    {
        /// <summary>
        /// As the first member, Equals is the enum's default value.
        /// </summary>
        Equals,
        DoesNotEqual,
        Contains,
        DoesNotContain,
        GreaterThan,
        LessThan,
        BeginsWith
    }
}
