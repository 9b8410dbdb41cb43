using Xunit;

// Each test of the app runs a phone process of its own; two at a time on these machines.
[assembly: CollectionBehavior(MaxParallelThreads = 2)]
