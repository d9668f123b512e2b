using Xunit;

// The service's logs, configuration and controller are process-wide singletons over fixed folders.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
