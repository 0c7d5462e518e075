using Xunit;

// The engine stand-in keeps static state: tests run one at a time, each on a fresh scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
