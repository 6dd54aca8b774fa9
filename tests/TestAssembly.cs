using Xunit;

// The Unity stand-in is one process-wide player: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
