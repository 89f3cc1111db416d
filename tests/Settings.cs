using Xunit;

// The engine stand-in is one per process, so tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
