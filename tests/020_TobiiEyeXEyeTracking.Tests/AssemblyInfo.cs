using Xunit;

// Every test drives the one simulated tracker of the stream library stand-in.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
