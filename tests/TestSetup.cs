// The tests share the stand-in devices' fixed loopback ports and the program's static services, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
