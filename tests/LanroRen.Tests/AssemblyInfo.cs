using Xunit;

// The app keeps one database connection and one main loop per process: tests run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
