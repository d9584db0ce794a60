/*
 * Debug overlay that shows average FPS and the worst frame time in milliseconds over a rolling
 * window of the last 10 unscaled frame deltas; it destroys itself in production. Each label is
 * rewritten only when its integer value changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FPS : MonoBehaviour
{
  private const int SampleCount = 10;
  [SerializeField]
  private TextV2 textFps;
  [SerializeField]
  private TextV2 textFrameTime;
  private Queue<float> samples;
  private int lastFps;
  private int lastMaxFrameTime;

  public FPS()
  {
    Queue<float> q = new Queue<float>();
    this.samples = q;
  }

  private void Awake()
  {
    if (Game.IsProduction)
    {
      Object.Destroy((Object) this.gameObject);
    }
    else
    {
      this.textFps.text = string.Empty;
      this.textFrameTime.text = string.Empty;
    }
  }

  private void Update()
  {
    float unscaledDeltaTime = Time.unscaledDeltaTime;
    // Nothing is shown until the queue holds 10 samples; after that, each frame drops the oldest
    // sample and adds the newest.
    if (this.samples.Count < 10)
    {
      this.samples.Enqueue(unscaledDeltaTime);
    }
    else
    {
      this.samples.Dequeue();
      this.samples.Enqueue(unscaledDeltaTime);
      // Example: 10 samples summing to 0.2 s give 10 / 0.2 = 50 FPS.
      int num = (int) (10.0 / this.samples.Sum());
      if (this.lastFps != num)
      {
        this.lastFps = num;
        this.textFps.text = num.ToString();
      }
      // The largest delta in the window, e.g. 0.033 s becomes 33 ms.
      int val1 = (int) ((double) this.samples.Max() * 1000.0);
      if (this.lastMaxFrameTime == val1)
        return;
      this.lastMaxFrameTime = val1;
      this.textFrameTime.text = val1.ToString();
    }
  }
}
