// Stand-in for the UniversalMediaPlayer asset. Nothing is decoded or shown: while a Path is set
// and the player has not been stopped, Position (0..1) moves on with time over Length seconds.
using UnityEngine;

public class UniversalMediaPlayer : MonoBehaviour
{
    public string Path = string.Empty;
    public float Length = 60f;
    public float Position { get; set; }
    public bool IsPlaying { get { return !string.IsNullOrEmpty(Path) && Position < 1f; } }

    public void Stop()
    {
        Position = 0;
    }

    void Update()
    {
        if (IsPlaying) Position = Mathf.Clamp(Position + Time.deltaTime / Length, 0, 1);
    }
}
