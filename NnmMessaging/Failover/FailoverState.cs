/*
 * Failover states of a box; Active is the only one.
 */
namespace NnmMessaging.Failover {
    public enum FailoverState {
        Active
    }
}
