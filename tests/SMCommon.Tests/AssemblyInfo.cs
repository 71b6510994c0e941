using Xunit;

// The library keeps its state in one settings file, the registry and the event log: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
