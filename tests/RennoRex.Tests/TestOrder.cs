// Each test class has a host of its own, and they run one at a time: the program queues background work
// through Hangfire's static API, which uses the storage of the host that started last, and the hosts share
// the environment (their connection strings) and Redis database 1.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
