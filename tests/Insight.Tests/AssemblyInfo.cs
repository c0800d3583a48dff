using Xunit;

// Mono loads the program's assembly references on several test threads at once and now and then
// deadlocks or crashes doing so; the tests run one class at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
