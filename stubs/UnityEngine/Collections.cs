// Stand-in for Unity's Unity.Collections: the allocator kinds netcode buffers are made with.
namespace Unity.Collections;

public enum Allocator { Invalid = 0, None = 0, Temp = 2, TempJob = 3, Persistent = 4 }
