public class EaseFuntion
{
    /// <summary>
    /// Linear tween: start at time 0, start + change at time duration.
    /// </summary>
    public static float Linear(float time, float start, float change, float duration)
    {
        return change * time / duration + start;
    }
}
