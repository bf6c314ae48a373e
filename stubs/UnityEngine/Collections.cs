// Stand-in for Unity's Unity.Collections: the allocator kinds netcode buffers are made with.
namespace Unity.Collections;

public enum Allocator { Temp = 2 }
