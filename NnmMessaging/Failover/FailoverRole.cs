/*
 * Failover roles a box can take; stand-alone is the only one.
 */
namespace NnmMessaging.Failover {
    public enum FailoverRole {
        STAND_ALONE
    }
}
