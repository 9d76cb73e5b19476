using Xunit;

// The stand-in engine is one static world: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
