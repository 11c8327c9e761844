// Stand-in for the UniversalMediaPlayer asset. Nothing is decoded or shown: while a Path is set
// and the player has not been stopped, Position (0..1) moves on with time over Length seconds,
// and onPositionChanged fires as the scene's position-changed event would.
using UnityEngine;
using UnityEngine.Events;

public class UniversalMediaPlayer : MonoBehaviour
{
    public string Path = string.Empty;
    public float Length = 60f;
    public UnityEvent onPositionChanged = new UnityEvent();
    public float Position { get; private set; }

    public void Stop()
    {
        Position = 0;
    }

    void Update()
    {
        if (string.IsNullOrEmpty(Path) || Position >= 1f) return;
        Position = Mathf.Clamp(Position + Time.deltaTime / Length, 0, 1);
        onPositionChanged.Invoke();
    }
}
