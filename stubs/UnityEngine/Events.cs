// Stand-in for Unity's UnityEngine.Events: actions and events whose Invoke runs the listeners added from code.
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);

public abstract class UnityEventBase { }

public class UnityEvent : UnityEventBase
{
    readonly List<UnityAction> calls = new();
    public void AddListener(UnityAction call) => calls.Add(call);
    public void Invoke() { foreach (var call in calls.ToArray()) call(); }
}

public class UnityEvent<T0> : UnityEventBase
{
    readonly List<UnityAction<T0>> calls = new();
    public void AddListener(UnityAction<T0> call) => calls.Add(call);
    public void Invoke(T0 arg0) { foreach (var call in calls.ToArray()) call(arg0); }
}
