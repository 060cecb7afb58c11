// The program queues background work through Hangfire's static API, which uses the storage of the host
// that started last; so the test classes, each with a host and database of its own, run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
