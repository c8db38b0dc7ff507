// The stand-ins (the virtual CAN bus and the SmartGate2 device) are shared state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
