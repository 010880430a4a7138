/*
 * Exposes a three-value State enum and a privately settable state property.
 */
using UnityEngine;
using Quavarel;
using Catastrophe;

public class MigrationTester : MonoBehaviour
{
    public enum State
    {
        Initializing,
        WaitingForGame,
        Restarting,
    }

    public State state { get; private set; }
}
