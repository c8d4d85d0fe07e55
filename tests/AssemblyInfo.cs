using Xunit;

// The engine stand-in keeps one world, one clock and one input state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
