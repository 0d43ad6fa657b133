using Xunit;

// The wizard tests share the installer's static state and its program-data folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
